/*
 * Names the fade-in, fade-out and sustain phases of the title state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using LorvoTec;

namespace blindgirl.GameStates
{
    enum FrontTitleState { FadeIn, FadeOut, Sustain }
}
