/*
 * Resolves a class name to a Type with Type.GetType, which returns null when the type is not
 * found.
 */
using System;

using LorvoTec;

using blindgirl.Game;

namespace blindgirl
{
    class GameTypeProvider : TypeProvider
    {
        public override Type FindType(string classname)
        {
            return Type.GetType(classname);
        }
    }
}
