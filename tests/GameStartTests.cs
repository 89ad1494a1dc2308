using LorvoTec;
using Microsoft.Xna.Framework;
using Xunit;

// the tests that open a graphics device share the one display
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace blindgirl.Tests
{
    public class GameStartTests
    {
        class Host : Microsoft.Xna.Framework.Game
        {
            public GraphicsDeviceManager Graphics;

            public Host()
            {
                Graphics = new GraphicsDeviceManager(this);
                Content.RootDirectory = "Content";
            }
        }

        [Fact]
        public void StateNamedInMenuDataIsCreatedByTheGamesTypeProvider()
        {
            using (Host host = new Host())
            {
                ((IGraphicsDeviceManager)host.Graphics).CreateDevice();
                GameStateStack.GetInstance().Initialise(host.Graphics, host.Content, new GameTypeProvider(), new GameEventProvider());

                Assert.IsType<GameStates.GameStateOptions>(GameStateStack.GetInstance().CreateState("blindgirl.GameStates.GameStateOptions"));
                Assert.Null(GameStateStack.GetInstance().CreateState("blindgirl.GameStates.NoSuchState"));
            }
        }
    }
}
