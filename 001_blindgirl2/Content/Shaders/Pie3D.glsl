// Effect "Shaders/Pie3D": the hold-to-scream countdown over the player (EntityDraw bucket 15): the quad's
// texture drawn as a pie growing clockwise from twelve o'clock up to the hand LimitDir (sin, -cos of the
// progress angle; x right, y down the texture). Split-screen clip as TexturedRawClip.
// param ViewProj float4x4
// param ColorTint float4 = 1 1 1 1
// param LimitDir float2 = 0 -1
// param ClipPlane float4 = 0 0 0 1
// sampler TextureMap 0 linear clamp
// attribute Position Position 0
// attribute Colour Color 0
// attribute TexCoord TextureCoordinate 0

varying vec4 vWorld;

// -- vertex shader
void main()
{
	vWorld = vec4(Position.xyz, 1.0);
	gl_Position = ClipPosition(vWorld * ViewProj);
	vFrontColor = Colour * ColorTint;
	vTexCoord0 = TexCoord;
}

// -- pixel shader
// clockwise angle from twelve o'clock, 0 to 2 pi
float Clockwise(vec2 d)
{
	float a = atan(d.x, -d.y);
	return a < 0.0 ? a + 6.2831853 : a;
}

void main()
{
	if (dot(vWorld, ClipPlane) < 0.0)
		discard;
	if (Clockwise(vTexCoord0.xy - 0.5) > Clockwise(LimitDir))
		discard;
	gl_FragColor = texture2D(TextureMap, vTexCoord0.xy) * vFrontColor;
}
