/*
 * Holds shared game definitions: a ground-tile description pairing passability with a texture and
 * colour, the sprite kinds that entities pass to the draw sink, and the world's progress states.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LorvoTec;

namespace blindgirl.Game
{
    struct GroundType
    {
        public bool pass;
        public Texture2D tex;
        public Color col;
    }

    enum EntityDrawType
    {
        WaveSim,
        EchoSim,

        RoomDoor,
        RoomDoorNormal,

        NoteNormal,
        NoteFull,

        GirlAnim,
        GirlTailL,
        GirlTailR,

        Z,
        Q,
        TimeToScream,

        WallBreakIndicator,
        WallBreakIndicatorOn,

        NoteSharp,
        NoteDot,
        NoteOneEight,
        NoteOneQuarter,
        NoteOneHalf,
        NoteOne,

        NoteSharpEmpty,
        NoteDotEmpty,
        NoteOneEightEmpty,
        NoteOneQuarterEmpty,
        NoteOneHalfEmpty,
        NoteOneEmpty,

        BeastBody,
        BeastEye,
        BeastEyeCentre,
        BeastGreenEye,
        BeastGreenEyeCentre,

        /// <summary>
        /// Max comes after every draw kind, so its integer value equals the number of kinds before
        /// it.
        /// </summary>
        Max
    }

    enum GameWorldState
    {
        Normal,
        TriggeredExit,
        TriggeredEnd
    }
}
