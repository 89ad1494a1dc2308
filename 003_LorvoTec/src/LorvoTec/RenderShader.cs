/*
 * Wraps one Effect and looks up its named parameters and two techniques once, in the constructor.
 * Read-only properties then hand out those handles so callers can set values each draw without a
 * name search. A name the effect lacks is cached as null, because the XNA parameter and technique
 * collections return null for unknown names. Callers must therefore check a handle before using
 * it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
	// An effect with the parameters and techniques the 3D pipeline sets cached,
	// so a RenderBatch and a Light don't look them up by name every draw.
	// Effect parameters: World, WorldNrm, ViewProj, EyePosition, HemiTopColour,
	// HemiBottomColour, LightDirection, LightColour, LightPositionRadius.
	// Techniques: DirHemi, Point and None (unlit).
	public class RenderShader
	{
		Effect m_Effect;

		EffectParameter m_ParamWorld;
		EffectParameter m_ParamWorldNrm;
		EffectParameter m_ParamViewProj;
		EffectParameter m_ParamEyePosition;

		EffectParameter m_HemiTopColour;
		EffectParameter m_HemiBottomColour;
		EffectParameter m_LightDirection;
		EffectParameter m_LightColour;
		EffectParameter m_LightPositionRadius;

		EffectTechnique m_TechDirHemi;
		EffectTechnique m_TechPoint;

		//----------------------------------------------------
		public RenderShader(Effect effect)
		{
			m_Effect = effect;

			// These lookups run once per RenderShader instance. The properties below only return
			// the stored handles.
			m_ParamWorld = effect.Parameters["World"];
			m_ParamWorldNrm = effect.Parameters["WorldNrm"];
			m_ParamViewProj = effect.Parameters["ViewProj"];
			m_ParamEyePosition = effect.Parameters["EyePosition"];

			m_HemiTopColour = effect.Parameters["HemiTopColour"];
			m_HemiBottomColour = effect.Parameters["HemiBottomColour"];
			m_LightDirection = effect.Parameters["LightDirection"];
			m_LightColour = effect.Parameters["LightColour"];
			m_LightPositionRadius = effect.Parameters["LightPositionRadius"];

			// Only DirHemi and Point are cached here. The unlit None technique has no field and
			// has to be fetched from ShaderEffect by name.
			m_TechDirHemi = effect.Techniques["DirHemi"];
			m_TechPoint = effect.Techniques["Point"];
		}

		/// <summary>
		/// RenderMaterial resolves its own slot names against this same Effect. Its texture and
		/// constant slots and these cached handles therefore all refer to one effect.
		/// </summary>
		public Effect ShaderEffect { get { return m_Effect; } }

		public EffectParameter ParamWorld { get { return m_ParamWorld; } }
		public EffectParameter ParamWorldNrm { get { return m_ParamWorldNrm; } }
		public EffectParameter ParamViewProj { get { return m_ParamViewProj; } }
		public EffectParameter ParamEyePosition { get { return m_ParamEyePosition; } }

		public EffectParameter HemiTopColour { get { return m_HemiTopColour; } }
		public EffectParameter HemiBottomColour { get { return m_HemiBottomColour; } }
		public EffectParameter LightDirection { get { return m_LightDirection; } }
		public EffectParameter LightColour { get { return m_LightColour; } }
		public EffectParameter LightPositionRadius { get { return m_LightPositionRadius; } }

		public EffectTechnique TechDirHemi { get { return m_TechDirHemi; } }
		public EffectTechnique TechPoint { get { return m_TechPoint; } }
	}
}
