// Effect "GPGPU\FluidDivergence": divergence of the velocity (one texel grid spacing), written to .x.
// Texture (slot 0, SpriteBatch's): velocity. TextureResolution: slab width, height, 1/width, 1/height.
// param TextureResolution float4
// sampler Texture 0

void main()
{
	vec2 uv = vTexCoord0.xy;
	vec2 dx = vec2(TextureResolution.z, 0.0);
	vec2 dy = vec2(0.0, TextureResolution.w);

	float l = texture2D(Texture, uv - dx).x;
	float r = texture2D(Texture, uv + dx).x;
	float u = texture2D(Texture, uv - dy).y;
	float d = texture2D(Texture, uv + dy).y;

	gl_FragColor = vec4(0.5 * ((r - l) + (d - u)), 0.0, 0.0, 1.0);
}
