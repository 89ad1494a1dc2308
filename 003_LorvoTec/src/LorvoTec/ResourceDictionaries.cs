/*
 * Pairs each loaded resource, whether a shader effect, sprite sheet, texture or property document,
 * with its string name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    /// <summary>
    /// Used for shaders
    /// </summary>
    struct ShaderEntry
    {
        public string Name;
        public Effect Shader;
    }

    /// <summary>
    /// Used for sprite sheets
    /// </summary>
    struct SpriteSheetEntry
    {
        public string Name;
        public SpriteSheet Sheet;
    }

    /// <summary>
    /// Has the same name-and-resource shape as the entries above, holding a 2D texture.
    /// </summary>
    struct TextureEntry
    {
        public string Name;
        public Texture2D Texture;
    }

    struct PropertyDocCacheEntry
    {
        public string Name;
        public PropertyDoc Doc;
    }

}
