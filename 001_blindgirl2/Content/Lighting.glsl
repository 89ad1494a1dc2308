// Effect "Lighting": meshes of the 3D pipeline (RenderModel through RenderSink and RenderBatch, wrapped in a
// RenderShader). VertexPositionNormalTexture; RenderBatch sets World, WorldNrm (the normals' rotation), ViewProj
// and EyePosition (no technique here has a highlight); a RenderMaterial binds DiffuseMap and DiffuseColour.
// Light.Apply picks the technique: DirHemi (LightColour from LightDirection, the direction towards the light,
// over an ambient running from HemiBottomColour below to HemiTopColour above), Point (LightColour from the
// position in LightPositionRadius.xyz, fading out linearly to nothing at its radius .w) or None (unlit).
// param World float4x4
// param WorldNrm float4x4
// param ViewProj float4x4
// param EyePosition float3
// param HemiTopColour float3
// param HemiBottomColour float3
// param LightDirection float3
// param LightColour float3
// param LightPositionRadius float4
// param DiffuseColour float4 = 1 1 1 1
// sampler DiffuseMap 0 linear wrap
// attribute Position Position 0
// attribute Normal Normal 0
// attribute TexCoord TextureCoordinate 0
varying vec3 vWorldPos;
varying vec3 vNormal;

// -- vertex shader
void main()
{
	vec4 p = vec4(Position.xyz, 1.0) * World;
	vWorldPos = p.xyz;
	vNormal = (vec4(Normal.xyz, 0.0) * WorldNrm).xyz;
	vTexCoord0 = TexCoord;
	gl_Position = ClipPosition(p * ViewProj);
}

// -- pixel shader
vec4 Surface()
{
	return texture2D(DiffuseMap, vTexCoord0.xy) * DiffuseColour;
}

// technique DirHemi
void main()
{
	vec3 n = normalize(vNormal);
	vec3 light = mix(HemiBottomColour, HemiTopColour, n.y * 0.5 + 0.5) + LightColour * max(dot(n, LightDirection), 0.0);
	vec4 s = Surface();
	gl_FragColor = vec4(s.rgb * light, s.a);
}

// technique Point
void main()
{
	vec3 n = normalize(vNormal);
	vec3 l = LightPositionRadius.xyz - vWorldPos;
	float d = length(l);
	vec4 s = Surface();
	gl_FragColor = vec4(s.rgb * LightColour * max(dot(n, l / d), 0.0) * max(1.0 - d / LightPositionRadius.w, 0.0), s.a);
}

// technique None
void main()
{
	gl_FragColor = Surface();
}
