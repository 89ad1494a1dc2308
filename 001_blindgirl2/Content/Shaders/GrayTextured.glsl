// Effect "Shaders/GrayTextured": the note glyphs of the level doors (EntityDraw buckets 22-31), drawn in
// grey: the texture's luminance, tinted and faded by the vertex colour. Split-screen clip as
// TexturedRawClip.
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
	vec4 c = texture2D(TextureMap, vTexCoord0.xy);
	float grey = dot(c.rgb, vec3(0.299, 0.587, 0.114));
	gl_FragColor = vec4(vec3(grey), c.a) * vFrontColor;
}
