// Effect "Shaders/ColourBlindClip": ImageProcess/ColourBlind on one side of the split-screen line
// (GameStateRoom, split screen with the colour-blind option; PostProcess.ColorBlind sets the rest).
// ClipPlane = (normal x, y, 0, strength): the line runs through the middle of the screen, the normal is
// in texture coordinates (y down) and points into the half that is simulated; that half is blended
// toward the simulation by the strength (the split's alpha), the other half is copied.
// param RGBToLMS float4x4
// param LMSToRGB float4x4
// param Correction0 float4x4
// param Correction1 float4x4
// param Select0 float3
// param Select1 float3
// param ClipPlane float4
// sampler Texture 0

void main()
{
	vec4 c = texture2D(Texture, vTexCoord0.xy);
	vec3 lms = (vec4(c.rgb, 1.0) * RGBToLMS).xyz;
	if (dot(lms, Select0) < dot(lms, Select1))
		lms = (vec4(lms, 1.0) * Correction0).xyz;
	else
		lms = (vec4(lms, 1.0) * Correction1).xyz;
	vec3 rgb = clamp((vec4(lms, 1.0) * LMSToRGB).xyz, 0.0, 1.0);

	float side = step(0.0, dot(ClipPlane.xy, vTexCoord0.xy - 0.5));
	gl_FragColor = vec4(mix(c.rgb, rgb, side * ClipPlane.w), c.a) * vFrontColor;
}
