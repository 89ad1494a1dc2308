// Effect "Shaders/Zoom2D": zoom about a point (HudOverlay transitions). ZoomFactor is 1/zoom:
// below 1 the image is magnified about ZoomCentre (texture coordinates).
// param ZoomCentre float2 = 0.5 0.5
// param ZoomFactor float = 1
// sampler Texture 0

void main()
{
	vec2 uv = ZoomCentre + (vTexCoord0.xy - ZoomCentre) * ZoomFactor;
	gl_FragColor = texture2D(Texture, uv) * vFrontColor;
}
