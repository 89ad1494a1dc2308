/*
 * Entry point of the game. The constructor sets up storage flags, a 1280x720 window, a variable
 * time step and the shared save data and player context. Initialize starts the managers, loads the
 * profile, poem, overlay and post-process, then pushes the logo state. Update clamps the frame
 * time and drives the state stack. Draw renders into an off-screen buffer and copies it to the
 * screen, through a colour-blind filter when asked. Saving and loading run as queued thread
 * commands.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


using LorvoTec;

using blindgirl.GameStates;



namespace blindgirl
{
	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public class GameMain : Microsoft.Xna.Framework.Game
	{
        /// <summary>
        /// Set in the constructor; other classes reach the running game through it.
        /// </summary>
        public static GameMain Inst = null;

        public static float TimeStep = 1f / 60f;

        /// <summary>
        /// The options state turns this on while it is shown. Draw applies the filter only when
        /// this is true and the profile setting is above 0.
        /// </summary>
        public static bool RenderColourBlind = false;

        GraphicsDeviceManager m_Graphics;
        SpriteBatch m_SpriteBatch;
        HudOverlay m_Overlay;
        SpriteFont m_FontMain;
        StringFormat m_BatchString;
        PostProcess m_PostProcess;
        float m_DeltaTime;
        Game.SaveConsumer m_SaveData;
        Game.PlayerContext m_PlayerContext;
        Game.PoemContent m_Poem;

        /// <summary>
        /// Volatile because the load command sets it from a worker thread. LoadGame and the end
        /// state clear it.
        /// </summary>
        public volatile bool Loaded;

		public GameMain()
		{
            Inst = this;
            GameProgress.SetTitle("blindgirl", "bg");
            StorageManager.HasProfileStorage = true;
            StorageManager.HasGlobalStorage = false;
            PlayerProfile.DefaultMustHaveProfile = true;
            m_Graphics = new GraphicsDeviceManager(this);

            m_Graphics.PreferredBackBufferWidth = 1280;
            m_Graphics.PreferredBackBufferHeight = 720;
            m_Graphics.IsFullScreen = false;

            // Update then receives the real elapsed time, which it clamps itself.
            IsFixedTimeStep = false;

            m_BatchString = new StringFormat();

            m_SaveData = new Game.SaveConsumer();
            m_SaveData.m_Data = new Game.SaveData();

            // The context is built on the same SaveData object that save and load fill.
            m_PlayerContext = new Game.PlayerContext(m_SaveData.m_Data);
      		Content.RootDirectory = "Content";
		}
        public Game.SaveData SaveData
        {
            get
            {
                return m_SaveData.m_Data;
            }
        }
		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize()
		{
		
			// Add your initialization logic here
            Components.Add(new GamerServicesComponent(this));

  			Camera.FullViewPort=m_Graphics.GraphicsDevice.Viewport;

			LorvoTec.GameStateStack.GetInstance().Initialise(m_Graphics,Content,
				new GameTypeProvider(),new GameEventProvider());
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);
            

            LorvoTec.TextureManager.GetInstance().Initialise(Content);
            LorvoTec.FontManager.GetInstance().Initialise(Content);
            LorvoTec.PropertyDocCache.GetInstance().Initalise(Content);
            LorvoTec.Hud.HudPage.m_Content = Content;

            blindgirl.Game.GroundTypes.Ground.Init();

            Texture2D[] avatars = new Texture2D[4];
            avatars[0] = LorvoTec.TextureManager.GetInstance().Texture("Textures\\guest_profile_1");
            avatars[1] = LorvoTec.TextureManager.GetInstance().Texture("Textures\\guest_profile_2");
            avatars[2] = LorvoTec.TextureManager.GetInstance().Texture("Textures\\guest_profile_3");
            avatars[3] = LorvoTec.TextureManager.GetInstance().Texture("Textures\\guest_profile_4");

            LorvoTec.PlayerProfileManager.GetInstance().Init(avatars);

            LorvoTec.RenderTargetManager.GetInstance().Initialise(m_Graphics, m_Graphics.PreferredBackBufferWidth, m_Graphics.PreferredBackBufferHeight);
            LorvoTec.AudioManager.GetInstance().Initialise("Content\\Audio\\","AudioProject.xgs");
            LorvoTec.AudioManager.GetInstance().LoadBanks();

            blindgirl.Game.GameProfile.GetInstance();

            // In XNA, base.Initialize initialises the components and calls LoadContent, so the
            // debug font exists after this line.
            base.Initialize();

            StorageManager.GetInstance().Init();

            m_Poem = new Game.PoemContent();
            m_Poem.Load();

            // Loads after StorageManager.Init and the profile setup above.
            m_PlayerContext.Load();

            m_Overlay = new HudOverlay();
            m_Overlay.Initalise(m_Graphics.GraphicsDevice);

            m_PostProcess = new PostProcess();
            m_PostProcess.Initialise(Content, m_Graphics, Camera.FullViewPort);
            m_PostProcess.InitColourBlind();

            blindgirl.GameStates.GameStateLogo NewState = new blindgirl.GameStates.GameStateLogo();
            LorvoTec.GameStateStackRequest NewRequest = new LorvoTec.GameStateStackRequest();
            NewRequest.State = NewState;
            NewRequest.Action = LorvoTec.GameStateAction.Push;
            // Play begins with the logo state, queued as a push on the state stack.
            LorvoTec.GameStateStack.GetInstance().AddCommand(NewRequest);

            TimeStep = 1f/60f;
            return;
		}

        /// <summary>
        /// Resets the save data, then rebuilds the context so it reads the fresh data.
        /// </summary>
        public void NewGame()
        {
            m_SaveData.m_Data.NewGame();
            m_PlayerContext = new Game.PlayerContext(m_SaveData.m_Data);
            m_PlayerContext.Load();
        }

        public void SaveGame()
        {
            // Queued only; the file is written later on the thread manager, always as
            // savedata2.xml.
            Game.ThreadCommandSaveData ActionCommand = new Game.ThreadCommandSaveData("savedata2.xml",m_SaveData);
            ThreadManager.GetInstance().AddCommand(ActionCommand);
        }
        public Game.PlayerContext PlayerContext
        {
            get
            {
                return m_PlayerContext;
            }
        }

        public Game.PoemContent Poem
        {
            get
            {
                return m_Poem;
            }
        }
        public void LoadGame()
        {
            // Stays false until the queued load command finishes.
            Loaded = false;
            Game.ThreadCommandLoadData ActionCommand = new Game.ThreadCommandLoadData("savedata2.xml", m_SaveData);
            ThreadManager.GetInstance().AddCommand(ActionCommand);

            m_PlayerContext = new Game.PlayerContext(m_SaveData.m_Data);
            m_PlayerContext.Load();
        }
        public bool DataWasRead
        {
            get
            {
                return m_SaveData.m_Loaded;
            }
        }
        public HudOverlay Overlay
        {
            get
            {
                return m_Overlay;
            }
        }
		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{
            FontManager.GetInstance().AddFont(FontEnum.Debug,Content.Load<SpriteFont>("Fonts/DebugFont"));
            m_FontMain = FontManager.GetInstance().Font(FontEnum.Debug);
            Debug.GetInstance().SetFont(m_FontMain);
		}

		/// <summary>
		/// UnloadContent will be called once per game and is the place to unload
		/// all content.
		/// </summary>
		protected override void UnloadContent()
		{
            // Stops the thread manager so no queued save or load outlives the game.
            ThreadManager.GetInstance().Shutdown();
		}

		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update(GameTime gameTime)
		{
            

            if(GameStateStack.GetInstance().RequestExit)
            {
                // Exit is requested, but the rest of this frame's update still runs.
                Exit();
            }

            PlayerProfileManager.GetInstance().Update();
            StorageManager.GetInstance().Update();


            TimeSpan Time = gameTime.ElapsedGameTime;
            m_DeltaTime = (float)Time.TotalMilliseconds/1000f;
            
            // Caps a step at 1/20 s; a 120 ms hitch becomes 0.05 s, so states never advance more
            // than that in one frame.
            if(m_DeltaTime > (1f/20f))
            {
                m_DeltaTime = (1f/20f);
            }

            GameStateStack.GetInstance().Update(m_DeltaTime);
            m_Overlay.Update(m_DeltaTime);

            InputManager.GetInstance().Update();

			base.Update(gameTime);
		}

		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Draw(GameTime gameTime)
		{
            // All states and the overlay draw into RenderBuffer, which is then copied to the
            // screen.
            RenderTarget2D Target = RenderTargetManager.GetInstance().Target(RT.RenderBuffer);
            m_Graphics.GraphicsDevice.SetRenderTarget(Target);


            GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);

			GameStateStack.GetInstance().Draw();

            m_Overlay.Draw(m_SpriteBatch, m_PostProcess);
            

            m_Graphics.GraphicsDevice.SetRenderTarget(null);
            m_PostProcess.m_Blend = BlendState.Opaque;
            m_PostProcess.ClearCorrection();


            if (RenderColourBlind==true && Game.GameProfile.ColourBlind() > 0)
            {
                // The profile value minus one picks the filter, so setting 1 gives filter 0.
                m_PostProcess.ColorBlind(Target, null, Game.GameProfile.ColourBlind() - 1);
            }
            else
            {

                m_PostProcess.ImageCopy(Target, null, Color.White);
            }
            

            // Debug output goes straight to the back buffer after the copy, so the filter does not
            // touch it.
            LorvoTec.Debug.GetInstance().Draw2D(GraphicsDevice);
            LorvoTec.Debug.GetInstance().Reset();

            base.Draw(gameTime);
		}

        
    }
}
