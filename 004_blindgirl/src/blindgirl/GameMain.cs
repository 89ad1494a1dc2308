/*
 * Sets up and runs the game. GameMain configures the window, storage and profile flags,
 * initialises the engine singletons in a fixed order and pushes the logo state. Each frame it
 * updates the game state stack, renders it into an off-screen target, and copies that to the
 * screen through an optional colour-blind filter. GameEventProvider turns named string events into
 * state stack requests or calls on the static GameMain.Inst. Save data lives in one SaveConsumer
 * whose SaveData is shared with PlayerContext, and saving and loading are queued as commands on
 * the ThreadManager.
 */
using System;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using System.Diagnostics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using LorvoTec;
using blindgirl.Game;

using blindgirl.GameStates;

namespace blindgirl
{
	class GameEventProvider : CustomEventProvider
	{
		/// <summary>
		/// Each name is tested in its own if and the names all differ, so one call acts on at most
		/// one branch; an unknown name does nothing.
		/// </summary>
		public override void Trigger(string EventName)
		{
			if(EventName=="NewGame")
			{
				// The confirmation dialog goes on top of the current state; Yes raises
				// NewGameCommit through this same method and No raises "pop".
				GameStateDialog gs = new GameStateDialog();
				gs.ErrorType = GameStateDialogType.Dialog;
				gs.m_PlayerIndex = InputManager.GetInstance().MasterIndex();
				gs.m_Title = "NewGame?";
				gs.m_Desc="Abandon all progress and start a new game?";
				gs.m_YesEvent = "NewGameCommit";
				gs.m_NoEvent = "pop";
				GameStateStackRequest gr = new GameStateStackRequest();
				gr.State = gs;
				gr.Action = GameStateAction.AddOnTop;
				GameStateStack.GetInstance().AddCommand(gr);
			}

			if(EventName=="NewGameCommit")
			{
				// Resets the shared save data and rebuilds the player context, then queues a save
				// before requesting the cut scene; in demo mode SaveGame writes nothing.
				GameMain.Inst.NewGame();
				GameMain.Inst.SaveGame();
				GameStateRoom.NextLevel = null;
				GameStateRoom.NextHubPoem = "first";
				GameStateStackRequest gsr1 = new GameStateStackRequest();
				gsr1.State = new GameStateCutScene(false);
				gsr1.Action = GameStateAction.Transition;
				GameStateStack.GetInstance().AddCommand(gsr1);
			}
			
			
			// Ignored until the logo state reports Done; the master pad becomes the default
			// storage unit before the save is loaded.
			if(EventName=="InputActivated" && GameStateLogo.Done)
			{
				StorageManager.GetInstance().SetDefaultUnit(InputManager.GetInstance().MasterIndex());
				AudioManager.GetInstance().PlayFX("breakstart");
				GameMain.Inst.LoadGame();
			}
			
			if(EventName=="CantShowMarket")
			{
				GameStateDialog gs = new GameStateDialog();
				gs.ErrorType = GameStateDialogType.DialogOK;
				gs.m_PlayerIndex = InputManager.GetInstance().MasterIndex();
				gs.m_Title = "Cannot purchase content!";
				gs.m_Desc="Please use an XBOX Live account that can purchase content in order to unlock the full version of BlindGiRl.";
				gs.m_YesEvent = "pop";
				gs.m_NoEvent = "pop";
				GameStateStackRequest gr = new GameStateStackRequest();
				gr.State = gs;
				gr.Action = GameStateAction.AddOnTop;
				GameStateStack.GetInstance().AddCommand(gr);
			}
			
			// Acts only when some input is active, and returns to the start state only if the
			// master player's profile is no longer signed in.
			if (EventName=="ProfileLogout" && InputManager.GetInstance().ActiveCount() > 0)
			{
				PlayerProfile pp = PlayerProfileManager.GetInstance().Profile(InputManager.GetInstance().MasterIndex());
				if (!pp.SignedIn)
				{
					GameStateStackRequest gsr2 = new GameStateStackRequest();
					gsr2.State = new GameStateStart();
					gsr2.Action = GameStateAction.Transition;
					GameStateStack.GetInstance().AddCommand(gsr2);					
				}
			}
			
			if (EventName=="TrialModeChange" && InputManager.GetInstance().ActiveCount() > 0)
			{
				GameStateStackRequest gsr3 = new GameStateStackRequest();
				gsr3.State = new GameStateStart();
				gsr3.Action = GameStateAction.Transition;
				GameStateStack.GetInstance().AddCommand(gsr3);
			}
			
			if (EventName == "TriggerRoomExit")
			{
				EntityPlayer.TriggerExitExternal = true;
			}
		}
	}
		
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class GameMain : Microsoft.Xna.Framework.Game
    {
		GraphicsDeviceManager m_Graphics;
        SpriteBatch m_SpriteBatch;
		
		HudOverlay 		m_Overlay;

		/// <summary>
		/// Set in the constructor and read by GameEventProvider, so a GameMain must be constructed
		/// before any event is triggered.
		/// </summary>
		public static GameMain Inst = null;
		
        SpriteFont m_FontMain;
		
		StringFormat m_BatchString;
		
		PostProcess m_PostProcess;

        float m_DeltaTime;
		
		
		
		SaveConsumer m_SaveData;
		
		PlayerContext m_PlayerContext;
		
		PoemContent m_Poem;
		
		public volatile bool Loaded;

		/// <summary>
		/// The default of 1/60 s is replaced at the end of Initialize by 1 divided by the display
		/// refresh rate.
		/// </summary>
		static public float TimeStep = 1.0f/60.0f;
	
		public SaveData SaveData
		{
			get { return m_SaveData.m_Data; }
		}
	
        public GameMain()
        {			
			// The storage and profile flags are set here, before Initialize sets up any manager.
			Inst  =this;
			GameProgress.SetTitle("blindgirl","bg");
			
			StorageManager.HasProfileStorage = true;
			StorageManager.HasGlobalStorage=false;
			PlayerProfile.DefaultMustHaveProfile = true;
			
            m_Graphics = new GraphicsDeviceManager(this);
			m_Graphics.PreferredBackBufferWidth=1280;
			m_Graphics.PreferredBackBufferHeight=720;
			
            m_Graphics.IsFullScreen = false;
			
			// With a variable time step, Update receives the real elapsed time, which it clamps.
			this.IsFixedTimeStep = false;
			
			m_BatchString = new StringFormat();
			
			m_SaveData = new SaveConsumer();
			m_SaveData.m_Data = new SaveData();
			
			// PlayerContext wraps the same SaveData instance as m_SaveData, which is why NewGame
			// and LoadGame rebuild it after changing that data.
			m_PlayerContext = new PlayerContext(m_SaveData.m_Data);
			
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // The component is added before base.Initialize so that it is initialised with the
            // other components; StorageManager.Init runs only after base.Initialize.
            Components.Add(new GamerServicesComponent(this));
            Camera.FullViewPort = m_Graphics.GraphicsDevice.Viewport;
			
			GameStateStack.GetInstance().Initialise(m_Graphics, Content,new GameTypeProvider(),new GameEventProvider());
			
			
			m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);
			TextureManager.GetInstance().Initialise(Content);
			FontManager.GetInstance().Initialise(Content);
			
			PropertyDocCache.GetInstance().Initalise(Content);
			LorvoTec.Hud.HudPage.m_Content = Content; 

			blindgirl.Game.GroundTypes.Ground.Init();
			
			

			// One guest picture for each of the four player indices is handed to the profile
			// manager.
			Microsoft.Xna.Framework.Graphics.Texture2D[] textures = new Microsoft.Xna.Framework.Graphics.Texture2D[4];
			textures[0] = TextureManager.GetInstance().Texture("Textures\\guest_profile_1");
			textures[1] = TextureManager.GetInstance().Texture("Textures\\guest_profile_2");
			textures[2] = TextureManager.GetInstance().Texture("Textures\\guest_profile_3");
			textures[3] = TextureManager.GetInstance().Texture("Textures\\guest_profile_4");
			PlayerProfileManager.GetInstance().Init(textures);
			
			RenderTargetManager.GetInstance().Initialise(m_Graphics, m_Graphics.PreferredBackBufferWidth, m_Graphics.PreferredBackBufferHeight);
			
			AudioManager.GetInstance().Initialise("Content\\Audio\\","AudioProject.xgs");
			
			AudioManager.GetInstance().LoadBanks();
			GameProfile.GetInstance();
			
			

            base.Initialize();
			
			StorageManager.GetInstance().Init();
			
			
			
			m_Poem = new PoemContent();
			m_Poem.Load();
			
			m_PlayerContext.Load();
			
			m_Overlay = new HudOverlay();
			
			m_Overlay.Initalise(m_Graphics.GraphicsDevice);
			
			m_PostProcess = new PostProcess();
			
			m_PostProcess.Initialise(Content,m_Graphics,LorvoTec.Camera.FullViewPort);
			
			m_PostProcess.InitColourBlind();
			
			GameStateStackRequest gr = new GameStateStackRequest();
			gr.State = new GameStateLogo();
			gr.Action = GameStateAction.AddOnTop;
			GameStateStack.GetInstance().AddCommand(gr);
			
			// Example: a 60 Hz display gives 1/60 s and a 50 Hz one gives 0.02 s.
			TimeStep = 1.0f / m_Graphics.GraphicsDevice.DisplayMode.RefreshRate;
		}
		
		public void NewGame()
		{
			m_SaveData.m_Data.NewGame();
			m_PlayerContext = new PlayerContext(m_SaveData.m_Data);
			m_PlayerContext.Load();
		}
		
		public void SaveGame()
		{
			// In demo mode nothing is saved; otherwise the write to savedata2.xml is queued and
			// the method returns at once.
			if (!GameProgress.GetInstance().IsDemo())
			{
				ThreadCommandSaveData cmd = new ThreadCommandSaveData("savedata2.xml",m_SaveData);			
				ThreadManager.GetInstance().AddCommand(cmd);
			}
		}
		
		public PlayerContext PlayerContext 
		{
			get { return m_PlayerContext; }
		}
	
		public PoemContent Poem 
		{
			get { return m_Poem; }
		}
		
		public void LoadGame()
		{	
			// Loaded is cleared and the read is queued, then PlayerContext is rebuilt straight
			// away from whatever m_Data holds at that moment; DataWasRead reports the
			// SaveConsumer's own loaded flag.
			Loaded = false;
			ThreadCommandLoadData cmd = new ThreadCommandLoadData("savedata2.xml",m_SaveData);
			ThreadManager.GetInstance().AddCommand(cmd);
			m_PlayerContext = new PlayerContext(m_SaveData.m_Data);
			m_PlayerContext.Load();
		}
		
		public bool DataWasRead 
		{
			get { return m_SaveData.m_Loaded; }
		}
		
		public HudOverlay Overlay
		{
			get { return m_Overlay; }
		}

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            FontManager.GetInstance().AddFont(FontEnum.MAIN , Content.Load<SpriteFont>("Fonts/DebugFont"));

            m_FontMain = FontManager.GetInstance().Font(FontEnum.MAIN);
			LorvoTec.Debug.GetInstance().SetFont(m_FontMain);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
			// Shuts down the thread manager that runs the queued save and load commands.
			ThreadManager.GetInstance().Shutdown();	
        }
		
        protected override void Update(GameTime gameTime)
        {
			// Exit is requested here, but the rest of this frame's update still runs.
			if(GameStateStack.GetInstance().RequestExit)
			{
				Exit();	
			}
			
			PlayerProfileManager.GetInstance().Update();
			
			
			
			StorageManager.GetInstance().Update();
			
			// Converts milliseconds to seconds and caps the result at 0.05 s, so a 120 ms hitch
			// advances the game by only 50 ms.
			m_DeltaTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds/1000.0f;

            if (m_DeltaTime > 0.05f)
            {
                m_DeltaTime = 0.05f;
            }

            bool active = IsActive;

            // The state stack updates before InputManager polls, so states act on the input read
            // at the end of the previous frame.
            GameStateStack.GetInstance().Update(m_DeltaTime);
			
			m_Overlay.Update(m_DeltaTime);
					
            // Let the original game update that can't be overrided.
			InputManager.GetInstance().Update();
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
			// The whole frame, game states plus HUD overlay, is drawn into the shared COMMON
			// target with no depth buffer; only the copy below reaches the back buffer.
			Microsoft.Xna.Framework.Graphics.RenderTarget2D rt = RenderTargetManager.GetInstance().Target(RT.COMMON);
			GraphicsDevice.SetRenderTarget(0, rt);
			
			m_Graphics.GraphicsDevice.DepthStencilBuffer = null;
			
            GraphicsDevice.Clear(Microsoft.Xna.Framework.Graphics.Color.Black);
           	GameStateStack.GetInstance().Draw();
			
            m_Overlay.Draw(m_SpriteBatch, m_PostProcess);
			
			m_Graphics.GraphicsDevice.SetRenderTarget(0, null);
						
			
			m_PostProcess.m_Blend = SpriteBlendMode.None;
			m_PostProcess.ClearCorrection();
			// A ColourBlind setting of 0 copies the frame unchanged, and any higher value N
			// selects filter N - 1, so setting 1 uses filter 0.
			if (GameProfile.ColourBlind() > 0)
			{
				m_PostProcess.ColorBlind(rt, null, GameProfile.ColourBlind()-1);			
			}
			else
			{
				m_PostProcess.ImageCopy(rt, null, Microsoft.Xna.Framework.Graphics.Color.White);
			}
			
			
			
			
			
			// Debug output is drawn over the final image after post-processing and then reset, so
			// it is gathered afresh each frame.
			LorvoTec.Debug.GetInstance().Draw2D(GraphicsDevice);
			LorvoTec.Debug.GetInstance().Reset();
			
			base.Draw(gameTime);
        }
    }
}
