// Effect "Shaders/EchoEffect": the echo, what the sounds have shown (EnvironmentEcho.DrawSim). Drawn over
// the previous echo (SpriteBatch's texture), it fades it and adds the wave energy that reaches walls:
// a texel that is a wall in the map (dark, per colour channel as in WaveEffect, solid level 0.5) gains the
// largest |wave| of itself and its four neighbours. EchoParams: texel width, texel height, seconds, unused.
// param EchoParams float4
// sampler Texture 0
// sampler WaveTexture 1
// sampler MapTexture 2

const float Fade = 1.0;     // per second
const float Gain = 8.0;     // per second, for a wave of 1

void main()
{
	vec2 uv = vTexCoord0.xy;
	vec2 dx = vec2(EchoParams.x, 0.0);
	vec2 dy = vec2(0.0, EchoParams.y);
	float seconds = EchoParams.z;

	vec4 energy = abs(texture2D(WaveTexture, uv));
	energy = max(energy, abs(texture2D(WaveTexture, uv - dx)));
	energy = max(energy, abs(texture2D(WaveTexture, uv + dx)));
	energy = max(energy, abs(texture2D(WaveTexture, uv - dy)));
	energy = max(energy, abs(texture2D(WaveTexture, uv + dy)));

	vec3 map = texture2D(MapTexture, uv).rgb;
	vec4 wall = 1.0 - step(vec4(0.5), vec4(map, max(map.r, max(map.g, map.b))));

	vec4 echo = texture2D(Texture, uv) * max(1.0 - Fade * seconds, 0.0);
	echo += wall * energy * Gain * seconds;
	gl_FragColor = clamp(echo, 0.0, 1.0);
}
