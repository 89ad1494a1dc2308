/*
 * Holds a player entity's flags: whether it is active, whether input is accepted (on by default),
 * its velocity and idle time. PartialReset is an empty virtual hook.
 */
using Microsoft.Xna.Framework;
using LorvoTec;

namespace blindgirl.Game
{
	class EntityPlayer : Entity
	{
		protected bool			m_Active;
		protected bool			m_InputActive;
		protected Vector2		m_Velocity;

		public float			m_IdleTime;

		public void SetActive(bool Active)
		{
			m_Active = Active;
		}

		public void SetInputActive(bool Active)
		{
			m_InputActive = Active;
		}

		public Vector2 Velocity
		{
			get
			{
				return m_Velocity;
			}
		}

		public EntityPlayer()
		{
			m_InputActive = true;
		}

		public virtual void PartialReset()
		{
		}


	};
}
