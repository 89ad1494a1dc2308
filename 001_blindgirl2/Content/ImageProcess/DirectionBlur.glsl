// Effect "ImageProcess/DirectionBlur": one-sided motion blur (PostProcess.DirectionBlur: cutscene fades,
// room transitions). SampleOffset holds relative steps along x (one texel each); tap i is read at
// Direction times that distance, so Direction is the blur length in taps.
// param Direction float2
// param SampleOffset float2[16]
// param SampleWeight float4[16]
// sampler Texture 0

void main()
{
	vec2 uv = vTexCoord0.xy;
	float along = 0.0;
	vec4 sum = vec4(0.0);
	for (int i = 0; i < 9; i++)
	{
		along += SampleOffset(i).x;
		sum += texture2D(Texture, uv + Direction * along) * SampleWeight(i);
	}
	gl_FragColor = sum * vFrontColor;
}
