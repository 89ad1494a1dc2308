// Effect "ImageProcess/ColourAdjust": colour matrix (PostProcess.ColorAdjust: tint and saturation),
// rgb' = Vector3.Transform(rgb, ColorMatrix); alpha kept.
// param ColorMatrix float4x4
// sampler Texture 0

void main()
{
	vec4 c = texture2D(Texture, vTexCoord0.xy);
	gl_FragColor = vec4((vec4(c.rgb, 1.0) * ColorMatrix).rgb, c.a) * vFrontColor;
}
