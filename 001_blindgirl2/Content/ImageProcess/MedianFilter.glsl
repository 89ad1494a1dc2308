// Effect "ImageProcess/MedianFilter": per-channel median of a 3x3 neighbourhood (PostProcess.Median).
// SampleOffset holds relative steps: tap i is read at the texture coordinate plus offsets 0..i.
// param SampleOffset float2[16]
// sampler Texture 0

#define SORT2(a, b) { vec4 t = a; a = min(t, b); b = max(t, b); }

void main()
{
	vec2 uv = vTexCoord0.xy + SampleOffset(0);
	vec4 p0 = texture2D(Texture, uv); uv += SampleOffset(1);
	vec4 p1 = texture2D(Texture, uv); uv += SampleOffset(2);
	vec4 p2 = texture2D(Texture, uv); uv += SampleOffset(3);
	vec4 p3 = texture2D(Texture, uv); uv += SampleOffset(4);
	vec4 p4 = texture2D(Texture, uv); uv += SampleOffset(5);
	vec4 p5 = texture2D(Texture, uv); uv += SampleOffset(6);
	vec4 p6 = texture2D(Texture, uv); uv += SampleOffset(7);
	vec4 p7 = texture2D(Texture, uv); uv += SampleOffset(8);
	vec4 p8 = texture2D(Texture, uv);

	// median of nine (exchange network), p4 ends up the median
	SORT2(p1, p2); SORT2(p4, p5); SORT2(p7, p8);
	SORT2(p0, p1); SORT2(p3, p4); SORT2(p6, p7);
	SORT2(p1, p2); SORT2(p4, p5); SORT2(p7, p8);
	SORT2(p0, p3); SORT2(p5, p8); SORT2(p4, p7);
	SORT2(p3, p6); SORT2(p1, p4); SORT2(p2, p5);
	SORT2(p4, p7); SORT2(p4, p2); SORT2(p6, p4);
	SORT2(p4, p2);

	gl_FragColor = p4 * vFrontColor;
}
