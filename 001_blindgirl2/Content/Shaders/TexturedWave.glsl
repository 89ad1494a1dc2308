// Effect "Shaders/TexturedWave": sprites seen only by the sound that reaches them (doors, the beast's body,
// wave-lit decals; additive EntityDraw buckets). SpriteMap is the sprite (sheet), read at the quad's
// texture coordinates; TextureMap is the wave field, set each frame by EntityDraw.SetTextures, read where
// the pixel is in the room: WaveSpace = (room origin x, z, 1 / room size x, z), the field's texture
// coordinates being (world x, z - origin) / size. The sprite x vertex colour is lit by each channel's
// amplitude, either sign (black where the field is still), alpha folded into the colour for the
// additive blend. Split-screen clip as TexturedRawClip.
// param ViewProj float4x4
// param ColorTint float4 = 1 1 1 1
// param WaveSpace float4 = 0 0 1 1
// param ClipPlane float4 = 0 0 0 1
// sampler TextureMap 0 linear clamp
// sampler SpriteMap 1 linear clamp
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
	vec2 field = (vWorld.xz - WaveSpace.xy) * WaveSpace.zw;
	vec3 light = clamp(abs(texture2D(TextureMap, field).rgb), 0.0, 1.0);
	vec4 c = texture2D(SpriteMap, vTexCoord0.xy) * vFrontColor;
	gl_FragColor = vec4(c.rgb * c.a * light, c.a);
}
