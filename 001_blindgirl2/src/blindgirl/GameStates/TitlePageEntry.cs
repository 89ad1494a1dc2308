/*
 * Holds one title-page entry: a HUD page, its layout name, fade-in, sustain and fade-out times,
 * and a keep flag.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;


using LorvoTec.Collision;
using LorvoTec.Hud;

namespace blindgirl.GameStates
{
    class TitlePageEntry
    {
        public HudPage HudPage;

        public string PageLayout;
        public float InTime;
        public float SustainTime;
        public float OutTime;
        public bool Keep;


        /// <summary>
        /// Sets 1 in, 2 sustain, 1 out, Keep false; HudPage and PageLayout are left untouched.
        /// </summary>
        public void Init()
        {
            InTime = 1.0f;
            OutTime = 1.0f;
            SustainTime = 2.0f;
            Keep = false;
        }
    }
}
