/*
 * Chooses how a prop's alpha follows sound: decaying from peaks, held after sound, or left as set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace blindgirl.Game
{
    public enum PropAlphaMode
    {
        Normal,
        Sustain,
        Always
    }
}
