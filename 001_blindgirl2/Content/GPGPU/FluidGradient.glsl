// Effect "GPGPU\FluidGradient": subtracts the pressure gradient from the velocity, leaving it divergence
// free, and stops flow through the walls (no normal velocity in the border texels).
// Texture (slot 0, SpriteBatch's): velocity, .xy. SecondTexture (slot 1, FluidSim sets LinearClamp):
// pressure, .x. TextureResolution: slab width, height, 1/width, 1/height.
// param TextureResolution float4
// sampler Texture 0
// sampler SecondTexture 1

void main()
{
	vec2 uv = vTexCoord0.xy;
	vec2 dx = vec2(TextureResolution.z, 0.0);
	vec2 dy = vec2(0.0, TextureResolution.w);

	float l = texture2D(SecondTexture, uv - dx).x;
	float r = texture2D(SecondTexture, uv + dx).x;
	float u = texture2D(SecondTexture, uv - dy).x;
	float d = texture2D(SecondTexture, uv + dy).x;

	vec4 vel = texture2D(Texture, uv);
	vel.xy -= 0.5 * vec2(r - l, d - u);

	if (uv.x < TextureResolution.z || uv.x > 1.0 - TextureResolution.z)
		vel.x = 0.0;
	if (uv.y < TextureResolution.w || uv.y > 1.0 - TextureResolution.w)
		vel.y = 0.0;

	gl_FragColor = vel;
}
