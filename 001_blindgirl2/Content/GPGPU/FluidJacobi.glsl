// Effect "GPGPU\FluidJacobi": one Jacobi iteration of the pressure Poisson equation:
// laplacian(p) = divergence. Clamped reads at the border give zero pressure gradient across the walls.
// Texture (slot 0, SpriteBatch's): pressure, .x. SecondTexture (slot 1, FluidSim sets LinearClamp):
// divergence, .x. TextureResolution: slab width, height, 1/width, 1/height.
// param TextureResolution float4
// sampler Texture 0
// sampler SecondTexture 1

void main()
{
	vec2 uv = vTexCoord0.xy;
	vec2 dx = vec2(TextureResolution.z, 0.0);
	vec2 dy = vec2(0.0, TextureResolution.w);

	float l = texture2D(Texture, uv - dx).x;
	float r = texture2D(Texture, uv + dx).x;
	float u = texture2D(Texture, uv - dy).x;
	float d = texture2D(Texture, uv + dy).x;
	float div = texture2D(SecondTexture, uv).x;

	gl_FragColor = vec4(0.25 * (l + r + u + d - div), 0.0, 0.0, 1.0);
}
