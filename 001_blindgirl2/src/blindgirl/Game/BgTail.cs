/*
 * Holds two small pieces of player animation support. BgTail moves one free point behind an anchor
 * with damped Verlet steps under a fixed downward pull, then pulls it halfway back toward its rest
 * length. PlayerAnimDB builds a lookup from each PlayerAnimState to a run of frames on a shared
 * sprite sheet, choosing the girl or boy textures at construction. Callers read the frame start,
 * frame count and rate from the returned PlayerAnimDBState.
 */
using System;
using Microsoft.Xna.Framework;

namespace blindgirl.Game
{
    public class BgTail
    {
        private Vector2 m_AnchorPt;
        private Vector2 m_FreePt;
        private Vector2 m_FreePtOld;
        private float m_Length;
        private Vector2 m_Direction;

        public BgTail()
        {
        }

        /// <summary>
        /// Must run before Update. The rest length is fixed here from the starting distance between
        /// the two points, and the old point equals the new one, so the tail starts at rest.
        /// </summary>
        public void SetUp(Vector2 Anchor, Vector2 Free)
        {
            m_AnchorPt = Anchor;
            m_FreePt=Free;
            m_FreePtOld = Free;

            m_Direction = m_FreePt - m_AnchorPt;
            m_Length = m_Direction.Length();
            m_Direction.Normalize();
        }

        public void Update(float fDeltaTime)
        {
            Vector2 A = new Vector2(0,-10.0f);
            Vector2 F0 = m_FreePt;
            // Damped Verlet step, the same as cur + 0.95*(cur - old) + A*dt². With cur (0,0), old
            // (0,1) and dt 0.1 this gives (0,-0.95) + (0,-0.1) = (0,-1.05).
            m_FreePt = 1.95f * m_FreePt - 0.95f * m_FreePtOld + A* fDeltaTime * fDeltaTime;
            m_FreePtOld = F0;

            Vector2 V = m_FreePt - m_AnchorPt;
            float fLen = V.Length();
            V.Normalize();
            m_Direction = V;
            // Moves the free point only halfway back to the rest length each step, which gives the
            // tail some stretch. Rest 10 and current 12 gives a new distance of 11.
            m_FreePt = m_AnchorPt + V * (m_Length*0.5f + fLen*0.5f);
        }

        public Vector2 Direction { get { return m_Direction; } }
        /// <summary>
        /// The owner can move the anchor between updates; the next Update drags the free point
        /// after it.
        /// </summary>
        public Vector2 Anchor { get { return m_AnchorPt; } set { m_AnchorPt = value; } }
    }

    public enum PlayerAnimState { Default, Idle, Blink, Walk, Run, Sing, Scream }

    public class PlayerAnimDBState
    {
        public PlayerAnimState State;
        public int RowFrame;
        public int FrameCount;
        public float FramesPerSecond;

        public PlayerAnimDBState(PlayerAnimState st, int r, int frames, float fps)
        {
            State = st;
            RowFrame = r;
            FrameCount = frames;
            FramesPerSecond = fps;
        }    
    }
    
    public class PlayerAnimDB
    {
        private System.Collections.Generic.List<PlayerAnimDBState> m_List = new System.Collections.Generic.List<PlayerAnimDBState>();
        private LorvoTec.SpriteSheet m_Sheet;
        public int Pitch;

        public PlayerAnimDB(LorvoTec.SpriteSheet sheet, bool Girl)
        {
            m_Sheet = sheet;
            this.Pitch = m_Sheet.WidthCount;

            if (Girl)
            {
                AddState(PlayerAnimState.Default, "Textures\\blindgirl\\blindgirl_default_.tga", 10.0f);
                AddState(PlayerAnimState.Idle, "Textures\\blindgirl\\blindgirl_idle_.tga", 10.0f);
                AddState(PlayerAnimState.Blink, "Textures\\blindgirl\\blindgirl_blink_.tga", 10.0f);
                AddState(PlayerAnimState.Walk, "Textures\\blindgirl\\blindgirl_walk_.tga", 20.0f);
                AddState(PlayerAnimState.Run, "Textures\\blindgirl\\blindgirl_run_.tga", 22.0f);
                AddState(PlayerAnimState.Sing, "Textures\\blindgirl\\blindgirl_sing_.tga", 10.0f);
                AddState(PlayerAnimState.Scream, "Textures\\blindgirl\\blindgirl_scream_.tga", 10.0f);
            }
            else
            {
                AddState(PlayerAnimState.Default, "Textures\\boy\\boy_default_.tga", 10.0f);
                AddState(PlayerAnimState.Idle, "Textures\\boy\\boy_idle_.tga", 10.0f);
                AddState(PlayerAnimState.Blink, "Textures\\boy\\boy_blink_.tga", 10.0f);
                AddState(PlayerAnimState.Walk, "Textures\\boy\\boy_walk_.tga", 20.0f);
                AddState(PlayerAnimState.Run, "Textures\\boy\\boy_run_.tga", 22.0f);
                AddState(PlayerAnimState.Sing, "Textures\\boy\\boy_sing_.tga", 10.0f);
                AddState(PlayerAnimState.Scream, "Textures\\boy\\boy_scream_.tga", 10.0f);
            }
        }

        private void AddState(PlayerAnimState state, string tex_name, float fps)
        {
            int idx = m_Sheet.GetIndex(tex_name);
            // GetIndex's result is multiplied by the sheet's width count, so RowFrame is the first
            // cell of that row in flat cell numbering. For example, a width of 8 and index 3 give
            // 24.
            m_List.Add(new PlayerAnimDBState(state, idx * Pitch, m_Sheet.RowItemCount(idx), fps));
        }

        /// <summary>
        /// Linear search that returns the first match. It returns null only if the state was never
        /// added, but both constructor branches add all seven states.
        /// </summary>
        public PlayerAnimDBState State(PlayerAnimState stateid)
        {
            foreach (PlayerAnimDBState st in m_List)
                if (st.State == stateid)
                    return st;
            return null;
        }
    }
}
