// Effect "ImageProcess/Convolution7": 7-tap convolution (PostProcess.Blur2, a separable Gaussian blur).
// SampleOffset holds relative steps: tap i is read at the texture coordinate plus offsets 0..i.
// param SampleOffset float2[16]
// param SampleWeight float4[16]
// sampler Texture 0

void main()
{
	vec2 uv = vTexCoord0.xy;
	vec4 sum = vec4(0.0);
	for (int i = 0; i < 7; i++)
	{
		uv += SampleOffset(i);
		sum += texture2D(Texture, uv) * SampleWeight(i);
	}
	gl_FragColor = sum * vFrontColor;
}
