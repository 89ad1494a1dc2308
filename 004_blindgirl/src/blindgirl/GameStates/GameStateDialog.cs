/*
 * Shows a modal message screen on the game state stack, built from one shared HUD layout, for a
 * lost controller, a missing storage device, or a caller-supplied yes/no or OK prompt. DoInit
 * reads ErrorType, the texts and m_PlayerIndex once, so they must be set before it runs; it uses
 * them to choose the visible button group and the shown texts. Update polls input for the same
 * type each frame. The two error types remove this state themselves through a stack request, while
 * the two prompt types only raise the stored custom event names on the stack.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using LorvoTec;
using LorvoTec.Hud;

namespace blindgirl.GameStates
{
	enum GameStateDialogType
	{
		None,
		InputManagerError,
		NoStorageError,
		Dialog,
		DialogOK
	}

	class GameStateDialog : GameStateBase
	{
		SpriteBatch m_SpriteBatch = null;
		HudPage m_HudPage = null;
		/// <summary>
		/// None matches no case in either switch, so DoInit changes no group or text and Update
		/// reacts to no input.
		/// </summary>
		public GameStateDialogType ErrorType = GameStateDialogType.None;
		public String m_Title = "";
		public String m_Desc = "";
		/// <summary>
		/// Event names handed to the stack on confirm and cancel; DialogOK reuses m_YesEvent for
		/// its single button.
		/// </summary>
		public String m_YesEvent = null;
		public String m_NoEvent = null;

		/// <summary>
		/// -1 lets any pad answer, using totals across all pads; another value restricts the prompt
		/// types to that pad.
		/// </summary>
		public int m_PlayerIndex = -1;

		public GameStateDialog()
		{
		}

		protected override void DoInit()
		{
			m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);

			PropertyDoc Doc = PropertyDocCache.GetInstance().PropertyDoc("Data\\HudPages\\ErrorHudLayout");
			m_HudPage = HudPage.LoadFromDoc(Doc);
			m_HudPage.ResetItems();
			m_HudPage.SetInputIndex(m_PlayerIndex);

			HudText textDesc = (HudText)m_HudPage.FindItemByName("Desc");
			HudText textTitle = (HudText)m_HudPage.FindItemByName("Title");

			// Each helper wraps one named button group so it can be hidden as a whole; every case
			// below disables all groups except the one matching its type.
			HudGroupUtil inputManagerGroup = new HudGroupUtil(m_HudPage, "Input", "");
			HudGroupUtil storageGroup = new HudGroupUtil(m_HudPage, "Storage", "");
			HudGroupUtil yesNoGroup = new HudGroupUtil(m_HudPage, "YesNo", "");
			HudGroupUtil okGroup = new HudGroupUtil(m_HudPage, "OK", "");

			switch( ErrorType )
			{
			case GameStateDialogType.InputManagerError:
				storageGroup.Enabled = false;
				yesNoGroup.Enabled = false;
				okGroup.Enabled = false;

				textTitle.Text = "controller disconnected!";

				// Only ErrorShowContinue keeps the input group visible; otherwise no group
				// remains, since Update closes this dialog once the input manager leaves both
				// error states.
				if( InputManager.GetInstance().State == InputManagerState.ErrorShowContinue )
				{
					textDesc.Text = "Xbox 360 controller has been disconnected.\n \nPlease re-connect the controller and press start.";
				}
				else
				{
					textDesc.Text = "Xbox 360 controller has been disconnected.\n \nPlease re-connect the controller.";
					inputManagerGroup.Enabled = false;
				}
				break;

			case GameStateDialogType.NoStorageError:
				inputManagerGroup.Enabled = false;
				yesNoGroup.Enabled = false;
				okGroup.Enabled = false;

				textTitle.Text = "no storage device!";
				textDesc.Text = "There is no storage device to save game progress.\n \nPlease attach and/or select a storage device. \n \nIf you choose to continue without a storage device, your progress will not be saved.";
				break;

			case GameStateDialogType.Dialog:
				inputManagerGroup.Enabled = false;
				storageGroup.Enabled = false;
				okGroup.Enabled = false;

				textTitle.Text = m_Title;
				if( textDesc != null )
					textDesc.Text = m_Desc;
				break;

			case GameStateDialogType.DialogOK:
				inputManagerGroup.Enabled = false;
				storageGroup.Enabled = false;
				yesNoGroup.Enabled = false;
					
				textTitle.Text = m_Title;
				if( textDesc != null )
					textDesc.Text = m_Desc;
				break;
			}
		}

		/// <summary>
		/// Queues a removal request for this very state on the stack rather than removing it
		/// directly.
		/// </summary>
		void PopMe()
		{
			GameStateStackRequest req = new GameStateStackRequest();
			req.State = this;
			req.Action = GameStateAction.Remove;
			GameStateStack.GetInstance().AddCommand(req);
		}

		public override void Update( float fDeltaTime )
		{
			m_HudPage.Update(fDeltaTime);

			switch( ErrorType )
			{
			case GameStateDialogType.InputManagerError:
				// Closes as soon as the input manager is in neither error state, whatever the
				// player pressed.
				if( InputManager.GetInstance().State != InputManagerState.ErrorShowDisconnect &&
					InputManager.GetInstance().State != InputManagerState.ErrorShowContinue )
				{
					AudioManager.GetInstance().PlayFX("TickYes");
					PopMe();
				}
				break;

			case GameStateDialogType.NoStorageError:
				{
					bool Ok = false;
					bool Yes = false;

					// With a player index set, this case reads the master pad rather than
					// m_PlayerIndex.
					if( m_PlayerIndex == -1 )
					{
						if( InputManager.GetInstance().TotalJustPressed(Buttons.X) )
						{
							Yes = true;
						}

						if( InputManager.GetInstance().TotalJustPressed(Buttons.A) )
						{
							Ok = true;
						}
					}
					else
					{
						InputPlayer State = InputManager.GetInstance().DirectPadStateMaster();
						if( State.JustPressed(Buttons.X) )
						{
							Yes = true;
						}

						if( InputManager.GetInstance().DirectPadStateMaster().JustPressed(Buttons.A) )
						{
							Ok = true;
						}
					}

					// A wins when A and X come in the same frame: A asks the storage manager to
					// select a device, X commits to no storage; either way the dialog removes
					// itself.
					if( Ok )
					{
						StorageManager.GetInstance().SelectStorage();
						PopMe();
					}
					else if( Yes )
					{
						AudioManager.GetInstance().PlayFX("TickNo");
						StorageManager.GetInstance().CommitNoStorage();
						PopMe();
					}
				}
				break;

			case GameStateDialogType.Dialog:
				{
					bool Yes = false;
					bool No = false;

					if( m_PlayerIndex == -1 )
					{
						Yes |= InputManager.GetInstance().TotalJustPressed(Buttons.X);

						No |= InputManager.GetInstance().TotalJustPressed(Buttons.B);
					}
					else
					{
						InputPlayer State = InputManager.GetInstance().DirectPadState(m_PlayerIndex);
						Yes |= State.JustPressed(Buttons.X);

						No |= State.JustPressed(Buttons.B);
					}


					// Yes wins when X and B come together; the dialog stays on the stack, so the
					// event fires on every frame a press is detected.
					if( Yes )
					{
						GameStateStack.GetInstance().TriggerCustomEvent(m_YesEvent);
					}
					else if( No )
					{
						GameStateStack.GetInstance().TriggerCustomEvent(m_NoEvent);
					}
				}
				break;

			case GameStateDialogType.DialogOK:
				{
					bool Ok = false;

					if( m_PlayerIndex == -1 )
					{
						Ok |= InputManager.GetInstance().TotalJustPressed(Buttons.A);
					}
					else
					{
						InputPlayer State = InputManager.GetInstance().DirectPadState(m_PlayerIndex);
						Ok |= State.JustPressed(Buttons.A);
					}

					if( Ok )
					{
						GameStateStack.GetInstance().TriggerCustomEvent(m_YesEvent);
					}
				}
				break;
			}
		}

		public override void Draw()
		{
			m_SpriteBatch.Begin();
			m_HudPage.Draw(m_SpriteBatch,1.0f);
			m_SpriteBatch.End();
		}
	}
}
