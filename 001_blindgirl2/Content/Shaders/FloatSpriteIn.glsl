// Effect "Shaders/FloatSpriteIn": a sound emitter (WaveField.DrawSim, one clone per emitter). Drawn over
// the emitter's 2x2 texels after the WaveEffect step, it writes the same step there plus the emitter's
// colour x amplitude (ColourFloat), within two texels of EmitterCentre (0..1; TextureSize in texels).
// The wave step is WaveEffect's, with the same parameters.
// param ColourFloat float4
// param EmitterCentre float2
// param TextureSize float2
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
	vec4 next = WaveStep(uv);
	vec2 texels = abs(uv - EmitterCentre) * TextureSize;
	if (texels.x < 2.0 && texels.y < 2.0)
		next += ColourFloat;
	gl_FragColor = next * Open(uv);
}
