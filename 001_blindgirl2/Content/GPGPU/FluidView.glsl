// Effect "GPGPU\FluidView": what FluidSim shows, the dye with a faint tint of the flow under it.
// Texture (slot 0, SpriteBatch's): dye. SecondTexture (slot 1, FluidSim sets LinearClamp): velocity, .xy.
// TextureResolution: slab width, height, 1/width, 1/height. VelocityTint: colour per texel-per-second.
// param TextureResolution float4
// param VelocityTint float
// sampler Texture 0
// sampler SecondTexture 1

void main()
{
	vec2 uv = vTexCoord0.xy;
	vec3 dye = texture2D(Texture, uv).rgb;
	vec2 vel = abs(texture2D(SecondTexture, uv).xy);

	vec3 tint = VelocityTint * vec3(vel.x, 0.5 * (vel.x + vel.y), vel.y);

	gl_FragColor = vec4(clamp(dye + tint, 0.0, 1.0), 1.0);
}
