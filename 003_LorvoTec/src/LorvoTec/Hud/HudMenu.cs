/*
 * MenuModule builds a list of items from a property tree, each with text, description, actions, a
 * fade time, a fade colour and a demo/retail mode. Each Update runs a state machine. In Normal,
 * the master pad moves the selection or activates an item. In Activated, it waits out the item's
 * fade time and then runs the item's actions, which queue game-state-stack commands or raise
 * events. In PostActivate, it waits briefly before returning to Normal. Draw renders the items
 * centred and stacked, and returns a fade colour. HudMenu stores the menu file, font names and
 * persistence flag, saves and loads them, and rebuilds a MenuModule on Reset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace LorvoTec.Hud
{
	public class MenuModule
	{
		private List<MenuItem> m_Items;
		private bool m_PersistSelection;
		private string m_SelectionSaveIdent;
		private HudItem m_DescHudItem;
		/// <summary>
		/// Index into m_Items of the highlighted item; UpdateControls clamps it to 0..Count-1 after
		/// each input.
		/// </summary>
		private int m_ItemSelected;
		private String m_MenuTitle;
		private MenuState m_MenuState;
		/// <summary>
		/// Reused across states: a 1 s timer at construction, the item's FadeTime while Activated,
		/// and 0.1 s during PostActivate.
		/// </summary>
		private Timer m_MenuStateTimer;
		/// <summary>
		/// When false, pressing A still saves the selection, but the menu neither activates nor
		/// plays the deny sound.
		/// </summary>
		private bool m_ActionEnabled;
		private SpriteFont m_MenuFont;
		private SpriteFont m_DescFont;

		private String m_ChangeSelectionFX;
		private String m_ActivateFX;
		/// <summary>
		/// Played when A is pressed on a disabled item or an item with no actions; it defaults to
		/// "Negative" and is not read from the menu data.
		/// </summary>
		private String m_DenyFX;

		public MenuModule()
		{
			m_SelectionSaveIdent = "";
			m_Items = new List<MenuItem>();
			m_ItemSelected = 0;
			m_MenuStateTimer = new Timer(1.0f);
			m_MenuState = MenuState.Normal;
			m_ActionEnabled = true;
			m_PersistSelection = false;
			m_DescHudItem = null;
			m_DenyFX = "Negative";

			m_ChangeSelectionFX = null;
			m_ActivateFX = null;
		}

		/// <summary>
		/// Turns persistence on. The id names the session entry where the selected index is saved
		/// when A is pressed and restored in Load, so it must be set before Load.
		/// </summary>
		public void SetSelectionIdent(String id)
		{
			m_SelectionSaveIdent = id;
			m_PersistSelection = true;
		}

		public void SetFont(SpriteFont font, SpriteFont dfont)
		{
			m_DescFont = dfont;
			m_MenuFont = font;
		}

		public void SetDescHudItem(HudItem item)
		{
			m_DescHudItem = item;
		}

		public void SetActionEnabled(bool flag)
		{
			m_ActionEnabled = flag;
		}

		public void Load(PropertyNode MenuRoot)
		{
			// Demo status is read once here, and the items below are filtered against it.
			bool DemoMode = GameProgress.GetInstance().IsDemo();

			PropertyNode Prop = MenuRoot.FindChildByName("Title");
			if (Prop != null)
			{
				m_MenuTitle = Prop.GetString();
			}

			Prop = MenuRoot.FindChildByName("ChangeSelectionFX");
			if (Prop != null)
			{
				m_ChangeSelectionFX = Prop.GetString();
			}

			Prop = MenuRoot.FindChildByName("ActivateFX");
			if (Prop != null)
			{
				m_ActivateFX = Prop.GetString();
			}

			foreach (PropertyNode MenuItemProp in MenuRoot.Children())
			{
				if (MenuItemProp.GetName() == "MenuItem")
				{
					MenuItem Item = new MenuItem();

					// Mode is a bit mask: 1 means demo only, 2 retail only, and the default 3
					// both. It is ANDed with the current build's bit below. For example, a Retail
					// item (2) in demo mode gives 2 & 1 = 0, so the item is disabled.
					int Mode = 3;
					PropertyNode ItemProp = MenuItemProp.FindChildByName("Text");
					if (ItemProp != null)
					{
						Item.Text = ItemProp.GetString();
					}

					ItemProp = MenuItemProp.FindChildByName("Description");
					if (ItemProp != null)
					{
						Item.Description = ItemProp.GetString();
					}

					// With an Actions block, each child becomes one action; without one, the
					// MenuItem node itself is parsed as a single action.
					ItemProp = MenuItemProp.FindChildByName("Actions");
					if (ItemProp != null)
					{
						foreach (PropertyNode act in ItemProp.Children())
						{
							MenuActionItem ai = new MenuActionItem();
							ai.Load(act);

							Item.Actions.Add(ai);
						}
					}
					else
					{
						MenuActionItem ai = new MenuActionItem();
						ai.Load(MenuItemProp);
					
						Item.Actions.Add(ai);
					}

					ItemProp = MenuItemProp.FindChildByName("FadeTime");
					if (ItemProp != null)
					{
						Item.FadeTime = ItemProp.GetFloat();
					}

					ItemProp = MenuItemProp.FindChildByName("FadeColour");
					if (ItemProp != null)
					{
						Item.FadeColour = ItemProp.GetVector4();
					}

					ItemProp = MenuItemProp.FindChildByName("Mode");
					if (ItemProp != null)
					{
						if (ItemProp.GetString() == "Demo")
						{
							Mode = 1;
						}
						if (ItemProp.GetString() == "Retail")
						{
							Mode = 2;
						}
					}

					if (DemoMode)
					{
						Mode = Mode & 1;
					}
					else
					{
						Mode = Mode & 2;
					}
					Item.Disabled = Mode == 0;

					// In a retail build, disabled items are left out entirely. In a demo build
					// they stay in the list, are drawn greyed and refuse activation.
					if ((Item.Disabled == false) || (DemoMode))
					{
						m_Items.Add(Item);
					}
				}
			}

			if (m_PersistSelection)
			{
				String SelectedItem = GameProgress.GetInstance().GetSessionItem(m_SelectionSaveIdent);
				// An empty session string means nothing was saved. A stored index past the end,
				// such as 5 when only 4 items loaded, falls back to 0.
				if (SelectedItem.Length > 0)
				{
					m_ItemSelected = Int32.Parse(SelectedItem);
					m_ItemSelected = (m_ItemSelected >= m_Items.Count) ? 0 : m_ItemSelected;
				}
			}
		}

		private void UpdateControls()
		{
			// Only the master player's pad drives the menu.
			InputPlayer mip = InputManager.GetInstance().DirectPadStateMaster();

			if (mip.JustPressed(Buttons.A))
			{
				// The selection is saved before the enable check, so it persists even when
				// activation is refused.
				if (m_PersistSelection)
				{
					GameProgress.GetInstance().SetSessionItem(m_SelectionSaveIdent, m_ItemSelected.ToString());
				}

				if (m_ActionEnabled)
				{
					if ((m_Items[m_ItemSelected].Disabled == false) && (m_Items[m_ItemSelected].Actions.Count != 0))
					{
						if (m_ActivateFX != null)
						{
							AudioManager.GetInstance().PlayFX(m_ActivateFX);
						}
						// Actions do not run yet. Update waits for this timer, and meanwhile Draw
						// blends toward the item's fade colour.
						m_MenuState = MenuState.Activated;
						m_MenuStateTimer = new Timer(m_Items[m_ItemSelected].FadeTime);
					}
					else
					{
						AudioManager.GetInstance().PlayFX(m_DenyFX);

                        // A refused marketplace item also raises the CantShowMarket custom event.
                        if(m_Items[m_ItemSelected].Actions.Count != 0 && m_Items[m_ItemSelected].Actions[0].Action == MenuAction.ShowMarket)
                        {
                            GameStateStack.GetInstance().TriggerCustomEvent("CantShowMarket");
                        }
					}
				}
			}
				
			InputHelperDPad idp = new InputHelperDPad();
			idp.Update(mip);

			if (idp.m_Down == true)
			{
				if (m_ChangeSelectionFX != null)
				{
					AudioManager.GetInstance().PlayFX(m_ChangeSelectionFX);
				}
				m_ItemSelected++;
			}

			if (idp.m_Up == true)
			{
				if (m_ChangeSelectionFX != null)
				{
					AudioManager.GetInstance().PlayFX(m_ChangeSelectionFX);
				}
				m_ItemSelected--;
			}

			// The selection does not wrap. Down on the last of 4 items makes the index 4, which is
			// clamped back to 3, though the change sound still plays.
			if (m_ItemSelected >= m_Items.Count)
			{
				m_ItemSelected = m_Items.Count - 1;
			}

			if (m_ItemSelected < 0)
			{
				m_ItemSelected = 0;
			}

			// The description item must be a HudText, because the cast result is used directly.
			if (m_DescHudItem != null)
			{
                (m_DescHudItem as HudText).Text = m_Items[m_ItemSelected].Description;
			}
		}

		/// <summary>
		/// Runs every action of the selected item in list order. State changes are queued on the
		/// game state stack with AddCommand rather than applied here.
		/// </summary>
		private void Activate()
		{
			foreach (MenuActionItem action in m_Items[m_ItemSelected].Actions)
			{
				switch (action.Action)
				{
					case MenuAction.PushStateRemoveAll:
					{
						// CreateState turns ActionData into a new state; a null result skips this
						// action without any message.
						GameState State = GameStateStack.GetInstance().CreateState(action.ActionData);
						if (State != null)
						{
							GameStateStackRequest request = new GameStateStackRequest();
							request.State = State;
							request.Action = GameStateAction.PushRemoveAll;
							GameStateStack.GetInstance().AddCommand(request);
						}
					}
					break;

					case MenuAction.PushState:
					{
						GameState State = GameStateStack.GetInstance().CreateState(action.ActionData);
						if (State != null)
						{
							GameStateStackRequest request = new GameStateStackRequest();
							request.State = State;
							request.Action = GameStateAction.Push;
							GameStateStack.GetInstance().AddCommand(request);
						}
					}
					break;

					case MenuAction.ReplaceState:
					{
						GameState State = GameStateStack.GetInstance().CreateState(action.ActionData);
						if (State != null)
						{
							// A replace is queued as a Pop followed by a Push, so the current
							// state is removed before the new one is added.
							GameStateStackRequest request = new GameStateStackRequest();
							request.Action = GameStateAction.Pop;
							GameStateStack.GetInstance().AddCommand(request);
							request = new GameStateStackRequest();
							request.State = State;
							request.Action = GameStateAction.Push;
							GameStateStack.GetInstance().AddCommand(request);
						}
					}
					break;

					case MenuAction.PopState:
					{
						GameStateStackRequest request = new GameStateStackRequest();
						request.Action = GameStateAction.Pop;
						GameStateStack.GetInstance().AddCommand(request);
					}
					break;

                    case MenuAction.ShowMarket:
                        {
                            try
                            {
                                // The master index is cast to PlayerIndex for the marketplace
                                // call. A GamerPrivilegeException raises CantShowMarket and is
                                // logged, and it does not propagate.
                                Guide.ShowMarketplace(
                                    (PlayerIndex)InputManager.GetInstance().MasterIndex());
                            }
                            catch (GamerPrivilegeException e)
                            {
                                GameStateStack.GetInstance().TriggerCustomEvent("CantShowMarket");

                                Debug.GetInstance().AddText("ShowMarketPlace exception: " + e.Message);
                               
                                System.Diagnostics.Trace.WriteLine(string.Format("Exception: {0}", e.Message));
                            }
                        }
                        break;

					case MenuAction.CustomEvent:
						GameStateStack.GetInstance().TriggerCustomEvent(action.ActionData);
						break;
				}
			}
			// The menu then holds for 0.1 s before Normal reads input again.
			m_MenuState = MenuState.PostActivate;
			m_MenuStateTimer = new Timer(0.1f);
		}

		public void Update(float fDeltaTime)
		{
			// The timer ticks every frame in every state, so a timer started during UpdateControls
			// begins counting on the next Update.
			m_MenuStateTimer.Update(fDeltaTime);

			switch (m_MenuState)
			{
				case MenuState.Normal:
				{
					UpdateControls();
				}
				break;

				case MenuState.Activated:
				{
					// Activate switches the state to PostActivate, so the actions run once per
					// activation.
					if (m_MenuStateTimer.IsFinished())
					{
						Activate();
					}
				}
				break;

				case MenuState.PostActivate:
				{
					if (m_MenuStateTimer.IsFinished())
					{
						m_MenuState = MenuState.Normal;
					}
				}
				break;
			}

			for (int i = 0; i < m_Items.Count; i++)
			{
				float target = 0.0f;
				if (i == m_ItemSelected)
				{
					target = 1.0f;
				}

				// Alpha eases toward 1 for the selected item and toward 0 for the others, at rate
				// 5. At 60 fps (dt ≈ 0.0167) each frame closes about 8% of the remaining gap.
				float dif = target - m_Items[i].Alpha;

				m_Items[i].Alpha += (dif * fDeltaTime * 5);

				// Marketplace items are enabled or disabled every frame from the master profile's
				// CanPurchase flag, but only while at least one input is active.
				if (m_Items[i].Actions.Count > 0 && m_Items[i].Actions[0].Action == MenuAction.ShowMarket)
				{
					if (InputManager.GetInstance().ActiveCount() > 0)
					{
						PlayerProfile Profile = PlayerProfileManager.GetInstance().Profile(InputManager.GetInstance().MasterIndex());

						m_Items[i].Disabled = Profile.CanPurchase == false;
					}
				}
			}
		}

		public Vector4 Draw(SpriteBatch batch, Vector2 MenuPos, float Alpha)
		{
			SpriteFont font = m_MenuFont;
			if (font != null)
			{
				foreach (MenuItem Item in m_Items)
				{
					// Unselected items settle at half opacity and the selected item at full, all
					// scaled by the caller's Alpha. For example, Item.Alpha 0 with Alpha 0.8 gives
					// 0.4.
					float itemAlpha = Item.Alpha * 0.5f + 0.5f;
					itemAlpha = itemAlpha * Alpha;

					Vector2 Measure = font.MeasureString(Item.Text);
					// The width is truncated to a whole number before being halved for centring.
					Measure.X = (int) Measure.X;
					// A black copy offset by (2, 2) acts as a drop shadow; it is drawn first so
					// the text covers it.
					batch.DrawString(font, Item.Text, MenuPos - Measure * 0.5f + new Vector2(2.0f, 2.0f), new Color(0.0f, 0.0f, 0.0f, itemAlpha));

					float disabled = 1.0f;
					if (Item.Disabled == true)
					{
						disabled = 0.7f;
					}
					batch.DrawString(font, Item.Text, MenuPos - Measure * 0.5f, new Color(disabled, disabled, disabled, itemAlpha));

					// Items stack downward by each string's measured height, with MenuPos as the
					// centre of the current line.
					MenuPos.Y += Measure.Y;
				}
			}

			// The returned colour is a fade for the caller to apply. It is transparent in Normal.
			// During Activated it blends from transparent black to FadeColour, so progress 0.25
			// gives a quarter of FadeColour. It holds at FadeColour during PostActivate.
			Vector4 FadeColour = m_Items[m_ItemSelected].FadeColour;
			switch (m_MenuState)
			{
				case MenuState.Activated:
				{
					Vector4 Source = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
					float progress = m_MenuStateTimer.Progress();
					if (progress > 1.0f)
					{
						progress = 1.0f;
					}

					return Source * (1.0f - progress) + FadeColour * progress;
				}

				case MenuState.PostActivate:
				{
					return FadeColour;
				}
			}
			return new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
		}
	}

	public class HudMenu : HudText
	{
		public string MenuXML
		{
			get { return m_MenuFile; }
			set { m_MenuFile = value; }
		}

		public bool PersistSelection
		{
			get { return m_PerssistSelection; }
			set { m_PerssistSelection = value; }
		}

		public string MenuFont
		{
			get { return m_MenuFontName; }
			set { m_MenuFontName = value; }
		}

		public string DescriptionFont
		{
			get { return m_DescFontName; }
			set { m_DescFontName = value; }
		}

		private string m_MenuFile;
		private string m_MenuFontName;
		private string m_DescFontName;
		private bool m_PerssistSelection;

		private SpriteFont m_MenuFont;
		private SpriteFont m_DescFont;

		private MenuModule m_Menu;

		public HudMenu()
		{
			m_MenuFontName = "";
			m_DescFontName = "";
			m_MenuFile = "";
			m_Menu = null;
			m_PerssistSelection = false;
		}

		/// <summary>
		/// Copies only the configuration; the module and fonts are rebuilt in Reset. Source must be
		/// a HudMenu.
		/// </summary>
		public override void CopyDataFrom(HudItem Source)
		{
			base.CopyDataFrom(Source);
			this.m_MenuFile = (Source as HudMenu).MenuXML;
			this.m_MenuFontName = (Source as HudMenu).MenuFont;
			this.m_DescFontName = (Source as HudMenu).DescriptionFont;
			this.m_PerssistSelection = (Source as HudMenu).PersistSelection;
		}

		/// <summary>
		/// Rebuilds the menu from its settings. With an empty MenuFile no module is created, and
		/// Update and Draw do nothing. Persistence is set before Load so the saved index can be
		/// restored.
		/// </summary>
		public override void Reset(HudPage Page)
		{
			if (m_MenuFontName != "")
			{
				m_MenuFont = FontManager.GetInstance().Font(m_MenuFontName);
			}

			if (m_DescFontName != "")
			{
				m_DescFont = FontManager.GetInstance().Font(m_DescFontName);
			}

			if(m_MenuFile != "")
			{
				PropertyDoc MenuDoc = PropertyDocCache.GetInstance().PropertyDoc(m_MenuFile);

				m_Menu = new MenuModule();

				if (m_PerssistSelection)
				{
					// The key combines the item name and the menu file, so the same menu file on
					// differently named items keeps separate selections.
					m_Menu.SetSelectionIdent(Name + "::" + m_MenuFile);
				}
				m_Menu.Load(MenuDoc.GetRoot());

				m_Menu.SetFont(m_MenuFont, m_DescFont);

				// The page item named DescriptionItem, if present, shows the selected item's
				// description.
				HudItem DescItem = Page.FindItemByName("DescriptionItem");
				m_Menu.SetDescHudItem(DescItem);
			}
		}

		public override void Save(PropertyNode Parent)
		{
			base.Save (Parent);

			// These child names must match the ones read in Load below.
			Parent.AddStringChild("MenuFontName", m_MenuFontName);
			Parent.AddStringChild("DescFontName", m_DescFontName);
			Parent.AddStringChild("MenuFile", m_MenuFile);
			Parent.AddBoolChild("PersistSelection", m_PerssistSelection);
		}

		public override void Load(PropertyNode Parent)
		{
			base.Load (Parent);

			PropertyNode Prop = Parent.FindChildByName("DescFontName");
			if (Prop != null)
			{
				m_DescFontName = Prop.GetString();
			}

			Prop = Parent.FindChildByName("MenuFontName");
			if(Prop != null)
			{
				m_MenuFontName = Prop.GetString();
			}

			Prop = Parent.FindChildByName("MenuFile");
			if(Prop != null)
			{
				m_MenuFile = Prop.GetString();
			}

			Prop = Parent.FindChildByName("PersistSelection");
			if(Prop != null)
			{
				m_PerssistSelection = Prop.GetBool();
			}
		}

		public override void Update(float fDeltaTime)
		{
			if (m_Menu != null)
			{
				m_Menu.Update(fDeltaTime);
			}
		}

		public override void Draw(SpriteBatch Batch, float Alpha)
		{
			if (m_Menu != null)
			{
				// The menu is centred horizontally on this item and starts at its top; the
				// returned fade colour is not used here.
				m_Menu.Draw(Batch, new Vector2(Centre.X, Position.Y), Alpha);
			}
		}
	}
}
