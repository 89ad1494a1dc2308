// Effect "Shaders/WaveDisplay": shows the float wave field (the logo's sound waves). Each channel's
// amplitude, either sign, becomes that colour's brightness, scaled by ColourFloat (rgb brightness, alpha).
// param ColourFloat float4 = 1 1 1 1
// sampler Texture 0

void main()
{
	vec4 wave = texture2D(Texture, vTexCoord0.xy);
	gl_FragColor = vec4(clamp(abs(wave.rgb), 0.0, 1.0) * ColourFloat.rgb, ColourFloat.a);
}
