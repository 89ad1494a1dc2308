/*
 * Each entry binds a named material slot to an effect parameter, carrying either a texture or a
 * four-component constant.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    public struct MaterialTextureEntry
    {
        public string SlotName;
        public Texture Texture;
        public EffectParameter Param;
    }

    public struct MaterialConstantEntry
    {
        public string SlotName;
        public Vector4 Constant;
        public EffectParameter Param;
    }
}
