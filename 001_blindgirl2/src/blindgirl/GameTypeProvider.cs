/*
 * Resolves class names to runtime types for the engine's type lookup by delegating to
 * Type.GetType, which returns null for names it cannot find.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

using LorvoTec;
using LorvoTec.Hud;

using blindgirl.GameStates;
using blindgirl.Game;

namespace blindgirl
{
    class GameTypeProvider : TypeProvider
    {
        public override Type FindType(String classname)
        {
            return System.Type.GetType(classname);
        }
    }
}
