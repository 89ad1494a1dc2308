// Effect "Particle": the billboard quads of a LorvoTec ParticleSystem (CustomVertex4, drawn additively).
// Each corner: Position 0 = its world position (w 1); Position 1 = (corner u, corner v, life 0..1, random 0..1).
// A particle is its TextureMap coloured by ColourPath at (life, random): the path runs the colour over a
// particle's life, a row per random variation.
// param ViewProj float4x4
// param ColorTint float4 = 1 1 1 1
// sampler TextureMap 0 linear clamp
// sampler ColourPath 1 linear clamp
// attribute PositionScale Position 0
// attribute Corner Position 1

// -- vertex shader
void main()
{
	gl_Position = ClipPosition(vec4(PositionScale.xyz, 1.0) * ViewProj);
	vTexCoord0 = Corner;
}

// -- pixel shader
void main()
{
	gl_FragColor = texture2D(TextureMap, vTexCoord0.xy) * texture2D(ColourPath, vTexCoord0.zw) * ColorTint;
}
