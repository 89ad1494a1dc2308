/*
 * Lists the HUD overlay states for level entry, completion, exit, game completion and restart.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace blindgirl
{
    public enum HudOverlayState
    {
        LevelEnter,
        LevelComplete,
        LevelExit,
        GameComplete,
        RoomRestart
    }
}
