// Effect "TexturedRaw": textured, coloured quads of an EntityDraw2DBucket (the default shader of
// EntityDraw2DScene entries). VertexPositionColorTexture in world space; SetupShader binds TextureMap,
// and Draw sets ViewProj and ColorTint each time.
// param ViewProj float4x4
// param ColorTint float4 = 1 1 1 1
// sampler TextureMap 0 linear clamp
// attribute Position Position 0
// attribute Colour Color 0
// attribute TexCoord TextureCoordinate 0

// -- vertex shader
void main()
{
	gl_Position = ClipPosition(vec4(Position.xyz, 1.0) * ViewProj);
	vFrontColor = Colour * ColorTint;
	vTexCoord0 = TexCoord;
}

// -- pixel shader
void main()
{
	gl_FragColor = texture2D(TextureMap, vTexCoord0.xy) * vFrontColor;
}
