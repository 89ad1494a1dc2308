// Effect "ImageProcess/Convolution9": 9-tap convolution (PostProcess.EdgeFilter, a 3x3 kernel).
// SampleOffset holds relative steps: tap i is read at the texture coordinate plus offsets 0..i.
// param SampleOffset float2[16]
// param SampleWeight float4[16]
// sampler Texture 0

void main()
{
	vec2 uv = vTexCoord0.xy;
	vec4 sum = vec4(0.0);
	for (int i = 0; i < 9; i++)
	{
		uv += SampleOffset(i);
		sum += texture2D(Texture, uv) * SampleWeight(i);
	}
	gl_FragColor = sum * vFrontColor;
}
