using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace LorvoTec.Hud
{
	// One entry of a menu file (Data\main_menu, Data\pause_menu), read by MenuModule.Load:
	//
	//   <MenuItem>
	//     <Text>Options</Text>
	//     <Description>...</Description>
	//     <Action>PushState</Action>
	//     <ActionData>blindgirl.GameStates.GameStateOptions</ActionData>
	//     <FadeTime>0.3</FadeTime>
	//     <FadeColour>0,0,0,1</FadeColour>
	//   </MenuItem>
	//
	// or, for several actions, <Actions> holding one node per action (any name), each
	// with its own <Action> and <ActionData>.
	internal class MenuItem
	{
		private string m_Text;
		private string m_Description;
		private List<MenuActionItem> m_Actions;
		private float m_FadeTime;
		private Vector4 m_FadeColour;
		private bool m_Disabled;
		private float m_Alpha;

		public MenuItem()
		{
			m_Text = "";
			m_Description = "";
			m_Actions = new List<MenuActionItem>();
			// Defaults are a half-second fade to opaque black.
			m_FadeTime = 0.5f;
			m_FadeColour = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);
			m_Disabled = false;
			m_Alpha = 0.0f;
		}

		public string Text
		{
			get { return m_Text; }
			set { m_Text = value; }
		}

		public string Description
		{
			get { return m_Description; }
			set { m_Description = value; }
		}

		/// <summary>
		/// Returns the live list, so callers add actions to it directly.
		/// </summary>
		public List<MenuActionItem> Actions
		{
			get { return m_Actions; }
		}

		// seconds from activation until the actions run
		public float FadeTime
		{
			get { return m_FadeTime; }
			set { m_FadeTime = value; }
		}

		public Vector4 FadeColour
		{
			get { return m_FadeColour; }
			set { m_FadeColour = value; }
		}

		public bool Disabled
		{
			get { return m_Disabled; }
			set { m_Disabled = value; }
		}

		// selection highlight, eased toward 1 while selected
		public float Alpha
		{
			get { return m_Alpha; }
			set { m_Alpha = value; }
		}
	}

	// What a menu item does when activated: <Action> is a MenuAction name, <ActionData> the
	// state class name (PushState, PushStateRemoveAll, ReplaceState) or the event name (CustomEvent).
	internal class MenuActionItem
	{
		private MenuAction m_Action;
		private string m_ActionData;

		public MenuActionItem()
		{
			m_Action = MenuAction.None;
			m_ActionData = "";
		}

		public MenuAction Action
		{
			get { return m_Action; }
			set { m_Action = value; }
		}

		public string ActionData
		{
			get { return m_ActionData; }
			set { m_ActionData = value; }
		}

		public void Load(PropertyNode Parent)
		{
			PropertyNode Prop = Parent.FindChildByName("Action");
			if (Prop != null && Prop.GetString() != null)
			{
				// The name is trimmed and matched case-insensitively. A name that isn't a
				// MenuAction makes Enum.Parse throw. A missing node leaves None.
				m_Action = (MenuAction)Enum.Parse(typeof(MenuAction), Prop.GetString().Trim(), true);
			}

			Prop = Parent.FindChildByName("ActionData");
			if (Prop != null && Prop.GetString() != null)
			{
				// Stored as read and not trimmed, unlike Action.
				m_ActionData = Prop.GetString();
			}
		}
	}
}
