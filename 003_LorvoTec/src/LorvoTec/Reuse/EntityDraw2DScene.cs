/*
 * Plays a 2D scene described by a PropertyNode tree: textured quads, each at a fixed or linearly
 * animated position, seen from above by a camera that moves between two points. EntityDraw2DScene
 * loads the entries and the camera path. RegisterPlayer then resolves each entry's texture and
 * shader to a draw id in the player's texture database, ahead of Draw. The player holds a local
 * time from 0 to 1 and moves the camera in Update. In Draw it fills its sink with one quad per
 * entry, renders the sink and clears it for the next frame.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LorvoTec.Reuse
{
	public class EntityDraw2DSceneAnimator
	{
		private Vector3	m_From;
		private Vector3	m_To;

		// Run in local time (0.0) - (1.0)
		public EntityDraw2DSceneAnimator()
		{
		}

		/// <summary>
		/// A missing From or To leaves that point at its previous value, which is zero for a new
		/// animator.
		/// </summary>
		public void Load(PropertyNode Parent)
		{
			PropertyNode tn;
			tn = Parent.FindChildByName("From");
			if (tn!=null) m_From = tn.GetVector3();
			tn = Parent.FindChildByName("To");
			if (tn!=null) m_To = tn.GetVector3();
		}

		// Linear interpolation between From and To
		public Vector3 GetPosition(float LocalTime)
		{
			// LocalTime 0 gives From and 1 gives To; From (0,40,0) and To (0,20,0) at 0.25 gives
			// (0,35,0).
			return (m_From*(1.0f - LocalTime) + m_To*LocalTime);
		}
	}

	internal class EntityDraw2DSceneEntry
	{
		public int	DrawID;
		private Vector3	m_Position;
		public float		Size;
		public Color	Colour;
		public string		Texture;
		public string		Shader;

		private EntityDraw2DSceneAnimator	m_Animator;

		// Attributes, Position, Texture, Shader, Size, Colour, Animator
		public void Load(PropertyNode Parent)
		{
			// Defaults are set first so that any child node left out keeps them; Texture has no
			// default and stays null.
			m_Position = new Vector3(0,0,0);
			Shader = "TexturedRaw";
			Size = 1.0f;
			Colour = Color.White;

			PropertyNode tn;

			tn = Parent.FindChildByName("Position");
			if (tn!=null) m_Position = tn.GetVector3();

			tn = Parent.FindChildByName("Texture");
			if (tn!=null) Texture = tn.GetString();

			tn = Parent.FindChildByName("Shader");
			if (tn!=null) Shader = tn.GetString();

			tn = Parent.FindChildByName("Size");
			if (tn!=null) Size = tn.GetFloat();

			tn = Parent.FindChildByName("Colour");
			if (tn!=null) Colour = tn.GetColor();

			tn = Parent.FindChildByName("Animator");
			if (tn!=null)
			{
				m_Animator = new EntityDraw2DSceneAnimator();
				m_Animator.Load(tn);
			}
		}

		// helper to deal with animated/non-animated
		public Vector3 Position(float LocalTime)
		{
			// A loaded animator overrides the fixed Position.
			if (m_Animator != null)
			{
				return (m_Animator.GetPosition(LocalTime));
			}
			
			return (m_Position);
		}
	}

	public class EntityDraw2DScene
	{
		private List<EntityDraw2DSceneEntry>	m_Entries;
		private EntityDraw2DSceneAnimator	m_CameraAnimator;
		private float	m_Duration;

		public EntityDraw2DScene()
		{
			m_Entries = new List<EntityDraw2DSceneEntry>();
			m_CameraAnimator = new EntityDraw2DSceneAnimator();
			m_Duration = 1.0f;
		}

		public void LoadFromDoc(PropertyNode Root)	// A whole scene document: camera/entry, and its length in seconds
		{
			Load(Root);

			PropertyNode tn = Root.FindChildByName("Duration");
			if (tn!=null) m_Duration = tn.GetFloat();
		}

		// Play starts again from the beginning: the scene itself holds no play state, its time is the player's
		public void ResetPlay()
		{
		}

		public float Duration
		{
			get { return (m_Duration); }
		}

		public void Load(PropertyNode Parent)	// Subnode of a playlist, contins camera/entry
		{
			// Entries are appended, so loading twice adds a second set. A missing Camera node
			// leaves the camera animator at zero From and To.
			foreach (PropertyNode tn in Parent.Children())
			{
				if (tn.GetName() == "Entry")
				{
					EntityDraw2DSceneEntry	Entry = new EntityDraw2DSceneEntry();
					Entry.Load(tn);
					m_Entries.Add(Entry);
				}
			}

			// If there is a camera entry (animator), load it
			PropertyNode camera = Parent.FindChildByName("Camera");
			if (camera != null)
			{
				m_CameraAnimator.Load(camera);
			}
		}

		// Looks up the texture entries in the player's texture database
		public void RegisterPlayer(EntityDraw2DScenePlayer player)
		{
			foreach (EntityDraw2DSceneEntry ent in m_Entries)
			{
				// Until this runs, each DrawID is zero.
				ent.DrawID = player.TextureDB.FindID(ent.Texture, ent.Shader, BucketBlend.Normal);
			}
		}

		public void Draw(EntityDraw2DSceneDraw Sink, float LocalTime)
		{
			foreach (EntityDraw2DSceneEntry ent in m_Entries)
			{
				Sink.AddBucketQuad(ent.Position(LocalTime), new Vector2(0,1), ent.Size, ent.DrawID, ent.Colour);
			}
		}

		public EntityDraw2DSceneAnimator CameraAnimator
		{
			get { return (m_CameraAnimator); }
		}
	}

	// XNA Actual Player
	public class EntityDraw2DScenePlayer
	{
		private EntityDraw2DSceneDraw				m_Sink;
		private EntityDraw2DCustomTextureDB			m_TexutreDB;
		private GraphicsDevice						m_GraphicsDevice;
		private EntityDraw2DScene					m_Scene;
		private Camera								m_Camera;
		private Vector3								m_CameraPos;
		private Vector3								m_CameraPosAt;
		private Vector3								m_CameraRight;
		private Vector3								m_CameraFrom;
		private Vector3								m_CameraTo;
		private float								m_LocalTime;

		public EntityDraw2DScenePlayer()
		{
			m_Sink = new EntityDraw2DSceneDraw();
			m_TexutreDB = new EntityDraw2DCustomTextureDB();

			m_TexutreDB.AddSink(m_Sink);
		}

		public void Iinitalise(GraphicsDevice device)
		{
			m_GraphicsDevice = device;
			m_Sink.Initialise(device);

			m_Scene = null;

			m_Camera = new Camera();
			m_Camera.Viewport = Camera.FullViewPort;

			// These camera positions are replaced by the scene's camera animator on the first
			// Update once a scene is set.
			m_CameraPos = new Vector3(0,40,0);
			m_CameraPosAt = new Vector3(0,0,0);
			m_CameraRight = new Vector3(0,0,1);
			m_CameraFrom = new Vector3(0,40,0);
			m_CameraTo = new Vector3(0,20,0);
			m_LocalTime = 0.0f;
		}

		public void SetLocalTime(float LocalTime)
		{
			m_LocalTime = LocalTime;
		}

		public void SetAbsoluteTime(float Time)	// seconds into the scene
		{
			// Converts seconds to local time: with Duration 4, Time 1 gives 0.25 and Time 6 clamps
			// to 1. A Scene must be set first.
			m_LocalTime = MathHelper.Clamp(Time / m_Scene.Duration, 0.0f, 1.0f);
		}

		public void Update(float fTime)
		{
			if (m_Scene != null)
			{
				// Update only moves the camera; its time comes from SetLocalTime or
				// SetAbsoluteTime.
				m_CameraPos = m_Scene.CameraAnimator.GetPosition(m_LocalTime);
			}
		}

		public void Draw(float Alpha)
		{
			if (m_Scene != null)
			{
				// Down from above
				Matrix mcam = MatrixHelp.LookAt(m_CameraPos, new Vector3(0,-1,0), new Vector3(0,0,1));

				m_Camera.SetCameraMatrix(mcam);
				m_Camera.Calculate();

				m_Scene.Draw(m_Sink, m_LocalTime);

				// X Brightness, Y contrast, Z XF.
				m_Sink.Draw(m_GraphicsDevice, m_Camera.m_ViewProj, new Vector4(1,1,1,Alpha));
				// Reset empties the sink after drawing, so each frame's quads are added afresh by
				// Scene.Draw.
				m_Sink.Reset();
			}
		}

		public EntityDraw2DSceneDraw Sink { get { return (m_Sink); } }
		public EntityDraw2DCustomTextureDB TextureDB { get { return (m_TexutreDB); } }

		public EntityDraw2DScene Scene { get { return (m_Scene); } set { m_Scene = value; } }
	}
}
