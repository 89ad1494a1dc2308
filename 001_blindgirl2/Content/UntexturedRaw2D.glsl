// Effect "UntexturedRaw2D": coloured 2D lines and boxes (Debug.AddLine2D, LineDraw2D, MonitorDraw),
// VertexPositionColor with the position in 0..1 of the screen or target, y down.
// attribute Position Position 0
// attribute Colour Color 0

// -- vertex shader
void main()
{
	gl_Position = ClipPosition(vec4(Position.x * 2.0 - 1.0, 1.0 - Position.y * 2.0, 0.0, 1.0));
	vFrontColor = Colour;
}

// -- pixel shader
void main()
{
	gl_FragColor = vFrontColor;
}
