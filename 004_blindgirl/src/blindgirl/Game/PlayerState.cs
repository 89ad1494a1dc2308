/*
 * Declares the player's animation states, from Default to Scream, and singing states: none
 * sounding, in a song, or blocked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using LorvoTec;

namespace blindgirl.Game
{
    public enum PlayerAnimState
    {
        Default,
        Idle,
        Blink,
        Walk,
        Run,
        Sing,
        Scream
    }

    public enum PlayerState
    {
        NotSinging, //nothing sounding
        InSong,     //currnetly playing some sound
        InTimeOut,  //song block
        /// <summary>
        /// Max's value, 3, equals the number of states before it.
        /// </summary>
        Max
    }
}
