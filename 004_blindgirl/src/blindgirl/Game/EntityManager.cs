/*
 * Owns the world's entity list and passes each per-frame call (update, draw, wavefield sampling,
 * debug draw, save-data load) on to every entity in insertion order. Entities in the removal list
 * are shut down and dropped at the start of the next Update, before any entity updates, so the
 * list never changes while it is being iterated.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using blindgirl.Game;
using LorvoTec;
using Microsoft.Xna.Framework.Graphics;

namespace blindgirl.Game
{
	class EntityManager
	{
		GameWorld			m_World;

		List<Entity>		m_EntityList;
		List<Entity>		m_RemoveList;


		public EntityManager( GameWorld World )
		{
			m_World = World;
			m_EntityList = new List<Entity>();
			m_RemoveList = new List<Entity>();
		}


		// ADD AN ENTITY TO THE LIST
		public void AddEntity( Entity ent )
		{
			// Init hands the entity its world before Reset runs, and the entity only gets Update
			// and Draw calls once it has been added to the list.
			ent.Init( m_World );
			ent.Reset();
			m_EntityList.Add( ent );
		}

		// UPDATE THE ENTITIES
		public void Update( float fTime )
		{
			foreach( Entity ent in m_RemoveList )
			{
				ent.Shutdown( m_World );
				m_EntityList.Remove( ent );
			}
			m_RemoveList.Clear();

			foreach( Entity ent in m_EntityList )
			{
				ent.Update( fTime );
			}
		}

		// DRAW THE ENTITIES
		public void Draw( EntityDraw sink )
		{
			foreach( Entity ent in m_EntityList )
			{
				ent.Draw( sink );
			}
		}


		// SAMPLE READING FROM A WAVEFIELD
		public void UpdateSample( Texture2D fld )
		{
			foreach( Entity ent in m_EntityList )
			{
				ent.UpdateSample( fld );
			}
		}


		public void Shutdown()
		{

			foreach( Entity ent in m_EntityList )
			{
				ent.Shutdown( m_World );
			}

			m_EntityList.Clear();
		}

		public void Debug_Draw( SpriteBatch batch )
		{
			foreach( Entity ent in m_EntityList )
			{
				ent.Debug_Draw( batch );
			}
		}

		public void LoadData( SaveData data )
		{
			foreach( Entity ent in m_EntityList )
			{
				ent.ReadData( data );
			}
		}

	}
}
