/*
 * Looks up local signed-in gamers and filters player names. Lookups scan Gamer.SignedInGamers by
 * PlayerIndex and fall back to null or a caller default when no one is signed in at that index.
 * The name helpers share one rule: only printable ASCII from 0x20 to 0x7E is allowed. One helper
 * reports the offending characters, and the other strips them and truncates the result.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace LorvoTec
{
    public class GamerHelper
    {
        /// <summary>
        /// Returns the first signed-in gamer whose PlayerIndex matches, or null when nobody is
        /// signed in on that controller.
        /// </summary>
        public static SignedInGamer GetSignedInGamer(PlayerIndex Index)
        {
            foreach (SignedInGamer InGamer in Gamer.SignedInGamers)
            {
                if (InGamer.PlayerIndex == Index)
                    return InGamer;
            }
            return null;
        }

        public static string GetSignedInGamerTag(PlayerIndex Index, string DefaultName)
        {
            SignedInGamer InGamer = GetSignedInGamer(Index);
            if (InGamer != null)
                return InGamer.Gamertag;
            return DefaultName;
        }

        /// <summary>
        /// Applies the same mode and value to every signed-in gamer, not just one index; nothing
        /// happens when no one is signed in.
        /// </summary>
        public static void SetPresence(GamerPresenceMode Mode, int Value)
        {
            foreach (SignedInGamer InGamer in Gamer.SignedInGamers)
            {
                InGamer.Presence.PresenceMode = Mode;
                InGamer.Presence.PresenceValue = Value;
            }
        }

        public static void SetPresence(GamerPresenceMode Mode)
        {
            SetPresence(Mode, 0);
        }

        /// <summary>
        /// Every rejected character is appended to FailedCharacters, so "A\tB" returns false with
        /// the tab listed; empty input returns true.
        /// </summary>
        public static bool IsCleanPlayerName(string Input, out string FailedCharacters)
        {
            FailedCharacters = "";
            bool OK = true;
            foreach(char Ch in Input)
            {
                if (Ch < 0x20 || Ch > 0x7E)
                {
                    OK = false;
                    FailedCharacters += Ch;
                }
            }
            return OK;
        }

        /// <summary>
        /// Stops once 15 characters are kept, so "Ab\tc" becomes "Abc" and a 20-letter name keeps
        /// its first 15.
        /// </summary>
        public static string GetCleanPlayerName(string Input)
        {
            string Out = "";
            foreach (char Ch in Input)
            {
                if (Ch >= 0x20 && Ch <= 0x7E)
                    Out += Ch;
                if (Out.Length >= 15)
                    break;
            }
            return Out;
        }
    }
}
