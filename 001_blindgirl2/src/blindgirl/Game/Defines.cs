/*
 * Declares shared enums for HUD overlays, prop alpha, player song state, world state, player type,
 * camera and the sprite kinds that entities draw with.
 */
namespace blindgirl
{
    public enum HudOverlayState { LevelEnter, LevelComplete, LevelExit, GameComplete, RoomRestart }

    namespace Game
    {
        public enum PropAlphaMode { Normal, Sustain, Always };

        /// <summary>
        /// Max comes last, so its value is 3, the number of real states before it.
        /// </summary>
        public enum PlayerState { NotSinging, InSong, InTimeOut, Max }

        enum GameWorldState { Normal, TriggeredExit, TriggeredEnd }

        enum PlayerType { Girl, Boy }

        enum CameraState { Normal, ZoomIn, ZoomOut }

        /// <summary>
        /// Max sits after the 43 named entries, so its value is 43.
        /// </summary>
        enum EntityDrawType {
            WaveSim,
            EchoSim,
            RoomDoor,
            RoomDoorNormal,
            NoteNormal,
            NoteFull,
            GirlAnim,
            GirlTailL,
            GirlTailR,
            BoyAnim,
            BoyFringe,
            BoyTailR,
            Z,
            Q,
            TheY,
            TimeToScream,
            WallBreakIndicator,
            WallBreakIndicatorGreen,
            WallBreakIndicatorBlue,
            WallBreakIndicatorOn,
            WallBreakIndicatorOnGreen,
            WallBreakIndicatorOnBlue,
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
            BeastBlueEye,
            BeastBlueEyeCentre,
            BeastWhiteEye,
            BeastWhiteEyeCentre,
            Max
        }
    }
}
