// Effect "Shaders/GraySpritePie": the HUD sing timer (GameStateRoom's pie panels, a SpriteBatch effect).
// The part of the pie the song has used, clockwise from twelve o'clock up to the hand LimitDir (sin, -cos
// of the progress angle; x right, y down the texture), is drawn grey; the rest in the sprite's colours.
// At (0, -1), song not started or over, nothing is grey.
// param LimitDir float2 = 0 -1
// sampler Texture 0

// clockwise angle from twelve o'clock, 0 to 2 pi
float Clockwise(vec2 d)
{
	float a = atan(d.x, -d.y);
	return a < 0.0 ? a + 6.2831853 : a;
}

void main()
{
	vec4 c = texture2D(Texture, vTexCoord0.xy) * vFrontColor;
	if (Clockwise(vTexCoord0.xy - 0.5) < Clockwise(LimitDir))
		c.rgb = vec3(dot(c.rgb, vec3(0.299, 0.587, 0.114)));
	gl_FragColor = c;
}
