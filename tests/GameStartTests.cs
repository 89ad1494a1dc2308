/*
 * Checks that the state stack, once initialised with the game's type provider, builds a state from
 * its fully qualified type name and gives null for a name that matches no state type.
 */
using LorvoTec;
using Microsoft.Xna.Framework;
using Xunit;

namespace blindgirl.Tests
{
    public class GameStartTests
    {
        [Fact]
        public void StateNamedInMenuDataIsCreatedByTheGamesTypeProvider()
        {
            using (TestGame.Host host = new TestGame.Host())
            {
                // Initialise must come before CreateState, inside the host's lifetime, since the
                // host supplies the graphics and content it takes.
                GameStateStack.GetInstance().Initialise(host.Graphics, host.Content, new GameTypeProvider(), new GameEventProvider());

                Assert.IsType<GameStates.GameStateOptions>(GameStateStack.GetInstance().CreateState("blindgirl.GameStates.GameStateOptions"));
                Assert.Null(GameStateStack.GetInstance().CreateState("blindgirl.GameStates.NoSuchState"));
            }
        }
    }
}
