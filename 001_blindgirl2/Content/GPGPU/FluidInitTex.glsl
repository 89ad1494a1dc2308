// Effect "GPGPU\FluidInitTex": seeds the FluidSim velocity slab (.xy = texels per second, texture space,
// +y down). SpriteBatch's texture is slot 0; the vertex colour picks the seed:
//   black : the noise texture; velocity = curl of its brightness (divergence free swirls)
//   white : text glyphs; coverage (.a) pushes upwards
// Used in SpriteSortMode.Immediate with BlendState.Opaque, so every sprite overwrites.
// TextureResolution: slab width, height, 1/width, 1/height.
// param TextureResolution float4
// sampler Texture 0

float Brightness(vec2 uv)
{
	return dot(texture2D(Texture, uv).rgb, vec3(0.3333333));
}

void main()
{
	vec2 uv = vTexCoord0.xy;
	vec2 d = 4.0 * TextureResolution.zw;

	// curl of the noise: (dn/dy, -dn/dx)
	float nx = Brightness(uv + vec2(d.x, 0.0)) - Brightness(uv - vec2(d.x, 0.0));
	float ny = Brightness(uv + vec2(0.0, d.y)) - Brightness(uv - vec2(0.0, d.y));
	vec2 noiseVel = vec2(ny, -nx) * 0.25 * TextureResolution.xy;

	// text rises
	float coverage = texture2D(Texture, uv).a;
	vec2 textVel = vec2(0.0, -0.05 * TextureResolution.y * coverage);

	float text = clamp(vFrontColor.r, 0.0, 1.0);
	gl_FragColor = vec4(mix(noiseVel, textVel, text), 0.0, 1.0);
}
