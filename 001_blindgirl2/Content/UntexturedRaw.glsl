// Effect "UntexturedRaw": coloured 3D lines (LorvoTec Debug.AddLine, HistogramGraphDraw),
// VertexPositionColor in world space.
// param ViewProj float4x4
// param ColorTint float4 = 1 1 1 1
// attribute Position Position 0
// attribute Colour Color 0

// -- vertex shader
void main()
{
	gl_Position = ClipPosition(vec4(Position.xyz, 1.0) * ViewProj);
	vFrontColor = Colour * ColorTint;
}

// -- pixel shader
void main()
{
	gl_FragColor = vFrontColor;
}
