using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
	// A shader plus the textures and constants to bind to its named slots.
	// Many materials can share one RenderShader; Apply() sets this material's
	// slots on it before a batch is drawn.
	public class RenderMaterial
	{
		RenderShader m_Shader;
		List<MaterialTextureEntry> m_Textures;
		List<MaterialConstantEntry> m_Constants;

		//----------------------------------------------------
		public RenderMaterial(RenderShader shader)
		{
			m_Shader = shader;
			m_Textures = new List<MaterialTextureEntry>(4);
			m_Constants = new List<MaterialConstantEntry>(4);
		}

		//----------------------------------------------------
		// Set the texture for an effect parameter (slot), replacing any earlier one.
		public void SetTexture(string SlotName, Texture tex)
		{
			MaterialTextureEntry ent = new MaterialTextureEntry();
			ent.SlotName = SlotName;
			ent.Texture = tex;
			// A slot name the effect lacks leaves Param null. Apply then skips the entry.
			ent.Param = m_Shader.ShaderEffect.Parameters[SlotName];

			// One entry per slot name. A repeat replaces the entry in place, so binding order
			// stays the order of first use.
			for (int i = 0; i < m_Textures.Count; i++)
			{
				if (m_Textures[i].SlotName == SlotName)
				{
					m_Textures[i] = ent;
					return;
				}
			}

			m_Textures.Add(ent);
		}

		//----------------------------------------------------
		// Set the constant for an effect parameter (slot), replacing any earlier one.
		public void SetConstant(string SlotName, Vector4 Value)
		{
			MaterialConstantEntry ent = new MaterialConstantEntry();
			ent.SlotName = SlotName;
			ent.Constant = Value;
			ent.Param = m_Shader.ShaderEffect.Parameters[SlotName];

			// One entry per slot name. A repeat replaces the entry in place rather than adding a
			// second one.
			for (int i = 0; i < m_Constants.Count; i++)
			{
				if (m_Constants[i].SlotName == SlotName)
				{
					m_Constants[i] = ent;
					return;
				}
			}

			m_Constants.Add(ent);
		}

		//----------------------------------------------------
		// Bind the slots to the shader and hand it back for the per-batch values.
		// A slot the effect doesn't have is skipped.
		public RenderShader Apply()
		{
			// Textures and constants share one effect, so this only binds values. The caller still
			// has to apply a pass before drawing.
			foreach (MaterialTextureEntry ent in m_Textures)
			{
				if (ent.Param != null)
					ent.Param.SetValue(ent.Texture);
			}

			foreach (MaterialConstantEntry ent in m_Constants)
			{
				if (ent.Param != null)
					ent.Param.SetValue(ent.Constant);
			}

			return m_Shader;
		}
	}
}
