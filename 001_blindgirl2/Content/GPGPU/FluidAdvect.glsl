// Effect "GPGPU\FluidAdvect": semi-Lagrangian advection, read the quantity where the flow came from.
// FluidSim uses it twice: velocity carried by itself, and the dye carried by the velocity.
// Texture (slot 0, SpriteBatch's): the quantity carried. SecondTexture (slot 1, FluidSim sets LinearClamp):
// velocity, .xy texels per second. TextureResolution: slab width, height, 1/width, 1/height.
// TimeStep: seconds per step. Dissipation: multiplier per step.
// param TextureResolution float4
// param TimeStep float
// param Dissipation float
// sampler Texture 0
// sampler SecondTexture 1

void main()
{
	vec2 uv = vTexCoord0.xy;
	vec2 vel = texture2D(SecondTexture, uv).xy;
	vec2 from = uv - TimeStep * vel * TextureResolution.zw;

	gl_FragColor = texture2D(Texture, from) * Dissipation;
}
