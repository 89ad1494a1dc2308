/*
 * Keeps the world's entities in insertion order and passes the frame's update, drawing, sampling
 * and save-data calls on to each of them in turn. AddEntity initializes and resets an entity
 * against the owning world before it joins the list, and Shutdown releases each entity and empties
 * the list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace blindgirl.Game {
  class EntityManager {
    GameWorld m_World;

    List<Entity> m_EntityList;
    List<Entity> m_RemoveList;
    public EntityManager(GameWorld World) {
      m_World = World;
      m_EntityList = new List<Entity>();
      m_RemoveList = new List<Entity>();
    }
    public void AddEntity(Entity ent) {
      ent.Init(m_World);
      ent.Reset();
      m_EntityList.Add(ent);
    }

    /// <summary>
    /// Entities queued for removal are shut down and dropped before the update pass, so the list is
    /// never changed while it is being enumerated.
    /// </summary>
    public void Update(float fTime) {
      foreach (Entity e in m_RemoveList) {
        e.Shutdown(m_World);
        m_EntityList.Remove(e);
      }
      m_RemoveList.Clear();

      foreach (Entity e in m_EntityList) {
        e.Update(fTime);
      }
    }

    public void Draw(EntityDraw sink) {
      foreach (Entity e in m_EntityList) {
        e.Draw(sink);
      }
    }

    public void UpdateSample(Texture2D fld) {
      foreach (Entity e in m_EntityList) {
        e.UpdateSample(fld);
      }
    }

    public void Shutdown() {
      foreach (Entity e in m_EntityList) {
        e.Shutdown(m_World);
      }

      m_EntityList.Clear();
    }

    public void Debug_Draw(SpriteBatch batch) {
      foreach (Entity e in m_EntityList) {
        e.Debug_Draw(batch);
      }
    }

    public void LoadData(SaveData data) {
      foreach (Entity e in m_EntityList) {
        e.ReadData(data);
      }
    }

    
  }
}
