// Effect "Shaders/TexturedRawClip": TexturedRaw (textured, coloured quads of an EntityDraw2DBucket: the
// player, beast eyes, notes, wall indicators, decals) with the split-screen clip: EntityDraw2DBase's
// Draw(..., ClipPlane) gives the plane (normal x, y, z, offset) of the half being drawn, and the pixels
// of world positions behind it (dot(normal, p) + offset < 0) are left to the other half. The default
// (0, 0, 0, 1) keeps all.
// param ViewProj float4x4
// param ColorTint float4 = 1 1 1 1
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
void main()
{
	if (dot(vWorld, ClipPlane) < 0.0)
		discard;
	gl_FragColor = texture2D(TextureMap, vTexCoord0.xy) * vFrontColor;
}
