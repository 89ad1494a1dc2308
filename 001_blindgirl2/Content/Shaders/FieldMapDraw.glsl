// Effect "Shaders/FieldMapDraw": the room's field map, the map the waves run in (FieldMapRuntime.DrawSim).
// Each tile that is not the open ground is drawn as its tile texture x its tile colour (GroundTypes:
// WaveRoomTile colour), over the white open floor: white lets every sound through, dark is a wall, and a
// coloured tile lets its own colours through (WaveEffect walls a channel below its solid level 0.5).
// sampler Texture 0

void main()
{
	gl_FragColor = texture2D(Texture, vTexCoord0.xy) * vFrontColor;
}
