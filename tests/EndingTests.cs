using blindgirl.Game;
using blindgirl.GameStates;
using LorvoTec;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace blindgirl.Tests
{
    /// <summary>
    /// xUnit shares one RoomGame across the tests of this class, so the finally block resets every
    /// static this test changes.
    /// </summary>
    public class EndingTests : IClassFixture<RoomGame>
    {
        RoomGame m_Game;

        public EndingTests(RoomGame game)
        {
            m_Game = game;
        }

        [Fact]
        public void TheLastNoteOfAStagePlaysTheSongTheEndScenesAndTheEndThenGoesBackToTheHub()
        {
            // a paid-for game (its purchase sends it back to "Press Start") whose save holds every note of stage 1 but the sixth
            RoomGame.Pads(3);
            Guide.SimulateTrialMode = false;
            m_Game.Frame();
            Assert.IsType<GameStateStart>(RoomGame.Top());
            RoomGame.Pads(3);
            SaveData save = GameMain.Inst.SaveData;
            save.NewGame();
            // Ten notes, 1 to 11 without 6, all of them in song context 0.
            for (int i = 1; i <= 11; i++)
                if (i != 6)
                    save.AddNote(i, 0);
            try
            {
                // level06's note, collected through its trigger: the stage is complete
                GameStateRoom room = m_Game.Enter("Data/Levels/level06", 6);
                GameWorldBG2 world = RoomGame.WorldOf(room);
                // Quarter-second frames shorten the waits below; put back to 1/60 in the finally
                // block.
                GameMain.TimeStep = 0.25f;
                // Stands the player in the centre of tile (13, 8), where level06's note trigger is
                // expected to pick up the note.
                world.Player.Position = world.Space.TileToWorld(new Vector2(13.5f, 8.5f));
                m_Game.FramesUntil(() => save.HasNote(6), 100);
                Assert.Equal(1, GameMain.Inst.PlayerContext.GetSongContext(1).CompleteStatus());
                Assert.True(GameStateRoom.StageComplete);

                // the hub plays the song through its portals, each pinged in turn, and fades to the end scene
                m_Game.FramesUntil(() => RoomGame.States().Count == 1 && RoomGame.States()[0] != room, 300);
                GameStateRoom hub = (GameStateRoom)RoomGame.States()[0];
                Assert.True(GameMain.Inst.PlayerContext.InHub());
                Assert.True((bool)RoomGame.Get(hub, "m_FinalPlaySong"));
                m_Game.FramesUntil(() => RoomGame.Top() is GameStateCutScene, 1000);
                // The last ping is 11, one for each note of the stage.
                Assert.Equal(11, (int)RoomGame.Get(hub, "m_FinalPlayLastPing"));
                // then The End of stage 1; X goes back to the hub, as the game is not finished
                m_Game.FramesUntil(() => RoomGame.Top() is GameStateTheEnd, 200);
                Assert.Single(RoomGame.States());
                m_Game.Frame();
                RoomGame.Press(Keys.X);
                m_Game.Frame();
                // Press with no keys releases X.
                RoomGame.Press();
                m_Game.FramesUntil(() => RoomGame.Top() is GameStateRoom, 100);
                Assert.True(GameMain.Inst.PlayerContext.InHub());
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                GameMain.TimeStep = 1f / 60f;
                GameStateRoom.StageComplete = false;
                save.NewGame();
                InputManager.GetInstance().Reset();
                RoomGame.Press();
            }
        }
    }
}
