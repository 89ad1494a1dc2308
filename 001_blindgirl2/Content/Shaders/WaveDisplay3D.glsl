// Effect "Shaders/WaveDisplay3D": the room-sized quads that show the sound (EntityDraw buckets 0 and 1):
// TextureMap is the wave field (bucket 0) or the echo (bucket 1), set each frame by EntityDraw.SetTextures,
// read at the quad's texture coordinates (the quad covers the room as the field does). Each channel's
// amplitude, either sign, becomes that colour's brightness, raised to Power (below 1 lifts faint sound),
// x the vertex colour and ColorTint. Split-screen clip as TexturedRawClip.
// param ViewProj float4x4
// param ColorTint float4 = 1 1 1 1
// param Power float = 1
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
	vec3 sound = clamp(abs(texture2D(TextureMap, vTexCoord0.xy).rgb), 0.0, 1.0);
	gl_FragColor = vec4(pow(sound, vec3(Power)), 1.0) * vFrontColor;
}
