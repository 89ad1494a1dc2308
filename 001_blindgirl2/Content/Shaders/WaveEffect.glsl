// Effect "Shaders/WaveEffect": one step of the wave equation on the float wave field (WaveField.DrawSim).
// Each channel of the HalfVector4 field is an independent wave (red, green, blue sounds, and a fourth):
//   next = W * (X * current - Y * previous + Z * laplacian(current))
// with X, Y, Z, W per channel: WaveIntegrationParams(0..3) are the X, Y, Z and W rows, one channel per
// component. The wave is zero where the wave map is dark: a channel is walled where the map's matching
// colour is below the solid level (so a coloured wall lets its own colour through; the fourth channel is
// walled where all three are). The caller sets point/clamp sampling on slots 0-2.
// param WaveIntegrationTexture float4
// param WaveIntegrationParams float4[4]
// sampler Texture 0
// sampler PreviousTexture 1
// sampler MapTexture 2

// WaveIntegrationTexture: texel width, texel height, solid level, unused
vec4 WaveStep(vec2 uv)
{
	vec2 dx = vec2(WaveIntegrationTexture.x, 0.0);
	vec2 dy = vec2(0.0, WaveIntegrationTexture.y);
	vec4 current = texture2D(Texture, uv);
	vec4 previous = texture2D(PreviousTexture, uv);
	vec4 laplacian = texture2D(Texture, uv - dx) + texture2D(Texture, uv + dx)
	               + texture2D(Texture, uv - dy) + texture2D(Texture, uv + dy) - 4.0 * current;
	vec4 next = WaveIntegrationParams(0) * current - WaveIntegrationParams(1) * previous
	          + WaveIntegrationParams(2) * laplacian;
	return next * WaveIntegrationParams(3);
}

vec4 Open(vec2 uv)
{
	vec3 map = texture2D(MapTexture, uv).rgb;
	return step(vec4(WaveIntegrationTexture.z), vec4(map, max(map.r, max(map.g, map.b))));
}

void main()
{
	vec2 uv = vTexCoord0.xy;
	gl_FragColor = WaveStep(uv) * Open(uv);
}
