// Effect "ImageProcess/Radial": radial blur toward Centre (PostProcess.RadialBlur, texture coordinates).
// SampleOffset holds relative steps along x (one texel each); tap i is read that far toward the centre.
// param Centre float2
// param SampleOffset float2[16]
// param SampleWeight float4[16]
// sampler Texture 0

void main()
{
	vec2 uv = vTexCoord0.xy;
	vec2 toCentre = Centre - uv;
	vec2 dir = dot(toCentre, toCentre) > 0.0 ? normalize(toCentre) : vec2(0.0);
	float along = 0.0;
	vec4 sum = vec4(0.0);
	for (int i = 0; i < 9; i++)
	{
		along += SampleOffset(i).x;
		sum += texture2D(Texture, uv + dir * along) * SampleWeight(i);
	}
	gl_FragColor = sum * vFrontColor;
}
