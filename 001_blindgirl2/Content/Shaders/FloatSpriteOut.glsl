// Effect "Shaders/FloatSpriteOut": reads the wave field back for the CPU (WaveSamplerComposite.Sample).
// Each sampler's wave texel is drawn into its 1x1 slot of a 16x16 Vector2 target that the game reads with
// GetData; the sprite colour is the sampler's SampleMask x 0.01 (a colour holds 0..1; the masks go up to
// 100), ColourFloat a further weight per channel. Out: x = mask . wave (what EntityProp, the breakable
// walls and the beast's DirectionalSensor use), y = mask . |wave| (the same, whatever the phase).
// TextureResolution (the target's size, 1/size) is not needed here.
// param ColourFloat float4 = 1 1 1 1
// param TextureResolution float4
// sampler Texture 0

void main()
{
	vec4 wave = texture2D(Texture, vTexCoord0.xy);

	// undo the x 0.01: a whole-number weight n arrives as a byte that truncates, (n - 0.39, n] after x 100;
	// snap those back to n, and keep weights below 1 as they come
	vec4 weight = vFrontColor * 100.0;
	vec4 whole = floor(weight + 0.4);
	weight = mix(weight, whole, step(0.5, whole)) * ColourFloat;

	gl_FragColor = vec4(dot(wave, weight), dot(abs(wave), weight), 0.0, 0.0);
}
