// Effect "Shaders/WaveTextured2D": the logo lit and rippled by the echo (GameStateLogo). SpriteBatch draws
// the echo texture; SpriteTexture (the logo) is read at the same place, SpriteCoord (x, y, width, height)
// being the part of it the echo covers, pushed along the echo's gradient, and tinted by the echo's colour.
// param SpriteCoord float4 = 0 0 1 1
// sampler Texture 0
// sampler SpriteTexture 1 linear clamp

const float Ripple = 0.1;

void main()
{
	vec4 echo = texture2D(Texture, vTexCoord0.xy);
	float bright = dot(echo.rgb, vec3(1.0 / 3.0));
	vec2 gradient = vec2(dFdx(bright), dFdy(bright));
	vec2 uv = SpriteCoord.xy + (vTexCoord0.xy + gradient * Ripple) * SpriteCoord.zw;
	vec4 logo = texture2D(SpriteTexture, uv);
	gl_FragColor = vec4(logo.rgb * echo.rgb, logo.a) * vFrontColor;
}
