/*
 * Two-player version of the world: a girl and a boy start at linked exits, one player holds input
 * at a time, and exit distance is measured to whichever player is closer. Slot i of m_IgnoreExit
 * is tied to player i. CreatePlayer fills slot 1, and SetTriggeredExit updates the slots whenever
 * an exit fires.
 */
using waveroom;

using LorvoTec;
using LorvoTec.Reuse;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input;

namespace blindgirl.Game
{
    class GameWorldBG2:GameWorld
    {
        EntityPlayer[] m_Players;

        public EntityPlayer GetPlayer(int i)
        {
            return m_Players[i];
        }
        /// <summary>
        /// Places the girl on Start's tile centre as player 0, with input off. It then places the
        /// boy as player 1 at the exit paired with Start, and leaves m_MainPlayer as the boy.
        /// </summary>
        public override void CreatePlayer(WaveRoomExit Start)
        {
            m_Players = new EntityPlayer[2];


            m_MainPlayer = new EntityPlayerBG(GameMain.Inst.PlayerContext, PlayerType.Girl);
            m_MainPlayer.Position = m_Space.TileToWorld(new Vector2(Start.X + 0.5f, Start.Y + 0.5f));

            m_Entities.AddEntity(m_MainPlayer);

            m_Players[0] = m_MainPlayer;
            
            WaveRoomExit ex = this.m_Level.GetPairedExit(m_Room, Start);

            WaveRoomExit ts = new WaveRoomExit();
            // An exit that pairs with itself has no partner. Room 255 then uses its own start
            // point; any other room uses the level start point only if it lies in this room.
            // Otherwise the boy shares the girl's tile.
            if (ex.IsEqualTo(Start))
            {
                if (m_Room.ID == 255)
                {
                    m_Room.GetStartPoint(out ex, true);
                }
                else
                {
                    WaveRoom rm = this.m_Level.GetStartPoint(out ts, true);
                    if (rm != null && m_Room.ID == rm.ID)
                    {
                        ex = ts;
                    }
                }
            }
            Start = ex;


            m_IgnoreExit[1] = ex;

            m_MainPlayer = new EntityPlayerBG(GameMain.Inst.PlayerContext, PlayerType.Boy);
            m_MainPlayer.Position = m_Space.TileToWorld(new Vector2(Start.X + 0.5f, Start.Y + 0.5f));

            m_Entities.AddEntity(m_MainPlayer);

            m_Players[1] = m_MainPlayer;

            m_Players[0].SetInputActive(false);
            
        }
        public void SetActivePlayer(int index)
        {
            m_MainPlayer.SetInputActive(false);
            m_MainPlayer = m_Players[index];
            m_MainPlayer.SetInputActive(true);
        }

        /// <summary>
        /// Returns the smaller of the two squared distances, so either player can reach an exit.
        /// </summary>
        public override float SqDistanceToExit(Vector2 pos)
        {
            Vector2 dist = pos - m_Players[0].Position;
            float sqDist = dist.LengthSquared();

            dist = pos - m_Players[1].Position;
            float sqDist2 = dist.LengthSquared();

            if (sqDist2 < sqDist)
            {
                return sqDist2;
            }
            return sqDist;
        }
        public override void SetTriggeredExit(WaveRoomExit ex)
        {
            // The note case pairs an exit with itself; paired exits follow the nearest-player rule
            // below.
            WaveRoomExit paired = m_Level.GetPairedExit(m_Room, ex);
            if (paired.IsEqualTo(ex))
            {
                // no pair (the note): LastExit is this exit, and the door the other player still stands on stays ignored
                m_IgnoreExit[1] = m_IgnoreExit[0] ?? m_IgnoreExit[1];
                m_IgnoreExit[0] = ex;
                return;
            }

            // Converts the exit tile's centre, tile + (0.5,0.5), to world space.
            Vector2 pos = new Vector2(ex.X, ex.Y);

            pos = m_Space.TileToWorld(pos + new Vector2(0.5f, 0.5f));


            Vector2 vDistA = pos - m_Players[0].Position;
            float sqDistA = vDistA.LengthSquared();

            Vector2 vDistB = pos - m_Players[1].Position;
            float sqDistB = vDistB.LengthSquared();

            // The nearer player's slot gets the triggered exit and the other slot gets its pair;
            // ties go to player 0.
            int ignoreIndex = 0;
            if (sqDistB < sqDistA)
            {
                ignoreIndex = 1;
            }

            int otherIndex = 1 - ignoreIndex;
            m_IgnoreExit[ignoreIndex] = ex;
            m_IgnoreExit[otherIndex] = paired;
        }
    }
}
