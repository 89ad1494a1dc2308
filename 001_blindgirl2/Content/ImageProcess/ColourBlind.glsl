// Effect "ImageProcess/ColourBlind": colour-blindness simulation (PostProcess.ColorBlind, types 0-2:
// protan, deutan, tritan). In LMS space the missing cone is rebuilt from the other two on one of two
// half-planes (through white and an anchor colour); Select0/Select1 pick the half-plane by comparing the
// ratio of the two remaining cones with white's. Matrices act on row vectors, as Vector3.Transform.
// param RGBToLMS float4x4
// param LMSToRGB float4x4
// param Correction0 float4x4
// param Correction1 float4x4
// param Select0 float3
// param Select1 float3
// sampler Texture 0

void main()
{
	vec4 c = texture2D(Texture, vTexCoord0.xy);
	vec3 lms = (vec4(c.rgb, 1.0) * RGBToLMS).xyz;
	if (dot(lms, Select0) < dot(lms, Select1))
		lms = (vec4(lms, 1.0) * Correction0).xyz;
	else
		lms = (vec4(lms, 1.0) * Correction1).xyz;
	vec3 rgb = (vec4(lms, 1.0) * LMSToRGB).xyz;
	gl_FragColor = vec4(clamp(rgb, 0.0, 1.0), c.a) * vFrontColor;
}
