/*
 * Lists font identifiers and a record that pairs an identifier and a name with a loaded
 * SpriteFont.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    public enum FontEnum
    {
        Debug,
        Buttons,
        Title,
        TitleMedium,
        TitleSmall,
        Standard,
        Menu,
        Score,
        ScoreBold,
        /// <summary>
        /// Takes value 9, after the nine other identifiers.
        /// </summary>
        InvalidID
    }

    struct FontEntry
    {
        public string Name;
        public FontEnum ID;
        public SpriteFont Font;
    }
}
