/*
 * Simulates one tail segment as a damped Verlet point tied to an anchor. SetUp fixes the rest
 * length and seeds the old position equal to the new one, so the point starts at rest. Each Update
 * integrates gravity along negative y, pulls the point partway back toward the rest length, and
 * records the unit Direction that results.
 */
using System;
using Microsoft.Xna.Framework;

/* BgTail
 * 
 * Verlet based tail, with constraints 
 */

namespace blindgirl.Game
{
    public class BgTail
    {
        public BgTail()
        {

        }

        public void SetUp( Vector2 Anchor, Vector2 Free )
        {
            m_AnchorPt = Anchor;
            m_FreePt = Free;
            m_FreePtOld = Free;

            m_Direction = m_FreePt - m_AnchorPt;
            m_Length = m_Direction.Length();
            m_Direction.Normalize();
        }

        public void Update( float fDeltaTime )
        {
            Vector2 gravity = new Vector2(0, -10);

            // Verle it
            Vector2 last = m_FreePt;
            // Verlet step with damping. The implied velocity (current minus old) is scaled by
            // 0.95, because 1.95p - 0.95old equals p + 0.95(p - old).
            m_FreePt = 1.95f * m_FreePt - 0.95f * m_FreePtOld + gravity * fDeltaTime * fDeltaTime;
            m_FreePtOld = last;

            // apply constraint
            Vector2 nDelta = m_FreePt - m_AnchorPt;
            float dist = nDelta.Length();
            nDelta.Normalize();

            
            m_Direction = nDelta;
            // Only half of the stretch is corrected each step. With rest length 2 and current
            // distance 3, the point is placed at distance 2.5.
            m_FreePt = m_AnchorPt + nDelta * (m_Length * 0.5f + dist * 0.5f);

        }

        public Vector2 Direction
        {
            get { return m_Direction; }
        }

        public Vector2 Anchor
        {
            get { return m_AnchorPt; }
            set { m_AnchorPt = value; }
        }

        Vector2 m_AnchorPt;
        Vector2 m_FreePt;
        Vector2 m_FreePtOld;
        float m_Length;

        Vector2 m_Direction;


    }
}
