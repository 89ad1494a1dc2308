/*
 * Uniform grid for 2D collision queries, covering a world box split into Width by Height tiles
 * stored row-major. Static line segments and dynamic colliders (a circle or a list of segments)
 * each sit in exactly one tile, picked from a single position by GetTile. A dynamic records its
 * tile so that it can be removed, and it must be passed to RepositionDynamic after it moves.
 * Collide checks a query circle against every tile its bounding box covers. It appends one contact
 * per hit, holding a contact point, a normal pointing toward the circle's centre and a penetration
 * depth.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;

namespace LorvoTec.Collision
{
    /// <summary>
    /// Body identifies the owner and is compared by reference against the caller in Collide to skip
    /// self-hits. RegisteredX and RegisteredY hold the tile the object is currently listed in.
    /// </summary>
    public class CollisionDynamic2D
    {
        public CollisionDynamic2DType Type;
        public Circle2D Circle;

        public List<LineSegment2D> SegList;

        public int RegisteredX;
        public int RegisteredY;

        public object Body;

        /// <summary>
        /// Only the SegList type allocates its list here. Circle is not set by the constructor;
        /// FinaliseSegments sets it for segment lists, and otherwise the caller assigns it.
        /// </summary>
        public CollisionDynamic2D(CollisionDynamic2DType T)
        {
            Type = T;

            if (Type == CollisionDynamic2DType.SegList)
            {
                SegList = new List<LineSegment2D>();
            }
        }

        /// <summary>
        /// Each segment runs from Origin to Origin+Direction, so 2*Origin+Direction is the sum of
        /// its two end points, counted as 2 points. For example, one segment with origin (0,0) and
        /// direction (4,2) gives (4,2)/2 = (2,1). With an empty list the division is 0/0, and the
        /// centre becomes NaN.
        /// </summary>
        public void FinaliseSegments()
        {
            // centre the circle on the mean of the segment end points
            Vector2 NewCentre = new Vector2(0, 0);
            float NumP = 0;

            foreach (LineSegment2D seg in SegList)
            {
                NewCentre += seg.Origin * 2 + seg.Direction;
                NumP += 2.0f;
            }

            NewCentre /= NumP;

            // The radius of 1 is never used by the SegList branch of Collide; this circle only
            // supplies the centre that decides tile placement.
            Circle = new Circle2D(NewCentre, 1.0f);
        }

        /// <summary>
        /// AddDynamic and RepositionDynamic use this position to choose the grid tile.
        /// </summary>
        public Vector2 Centre
        {
            get
            {
                return Circle.Origin;
            }
        }
    };

    /// <summary>
    /// One grid cell: static segments plus the dynamics whose centre falls inside it.
    /// </summary>
    class CollisionTile2D
    {
        public List<LineSegment2D> m_Static;
        public List<CollisionDynamic2D> m_Dynamic;
    };

    public class CollisionWorld2D
    {
        /// <summary>
        /// The grid index is x + y*Width. m_WorldToLocal is tiles per world unit along each axis.
        /// With Width 10 and Extents.X 100 the scale is 0.1, so a point 55 units past bounds.Min on
        /// X lands in column 5.
        /// </summary>
        public CollisionWorld2D(int Width, int Height, Box2D bounds)
        {
            m_Width = Width;
            m_Height = Height;
            m_Bounds = bounds;
            m_Grid = new CollisionTile2D[Width * Height];

            for (int i = 0; i < Width * Height; i++)
            {
                m_Grid[i] = new CollisionTile2D();
                m_Grid[i].m_Static = new List<LineSegment2D>();
                m_Grid[i].m_Dynamic = new List<CollisionDynamic2D>(4);
            }

            m_WorldToLocal = new Vector2((float)m_Width / bounds.Extents.X, (float)m_Height / bounds.Extents.Y);
        }

        /// <summary>
        /// The segment goes into the single tile that contains pos, not into every tile it crosses.
        /// Collide finds it only when the query's tile range includes that tile.
        /// </summary>
        public void AddSegment(Vector2 pos, LineSegment2D seg)
        {
            int x, y;
            GetTile(pos, out x, out y);
            m_Grid[x + y * m_Width].m_Static.Add(seg);
        }

        public void AddDynamic(CollisionDynamic2D dyn)
        {
            Vector2 pos = dyn.Centre;
            int x, y;
            GetTile(pos, out x, out y);
            m_Grid[x + y * m_Width].m_Dynamic.Add(dyn);
            dyn.RegisteredX = x;
            dyn.RegisteredY = y;
        }

        /// <summary>
        /// This uses the recorded tile rather than the current centre, so it still finds the object
        /// after it has moved.
        /// </summary>
        public void RemoveDynamic(CollisionDynamic2D dyn)
        {
            m_Grid[dyn.RegisteredX + dyn.RegisteredY * m_Width].m_Dynamic.Remove(dyn);
        }

        /// <summary>
        /// Nothing happens while the centre stays in the same tile. Otherwise the object is removed
        /// from its recorded tile and added to its new one.
        /// </summary>
        public void RepositionDynamic(CollisionDynamic2D dyn)
        {
            Vector2 pos = dyn.Centre;
            int x, y;
            GetTile(pos, out x, out y);

            if (dyn.RegisteredX == x && dyn.RegisteredY == y)
                return;

            RemoveDynamic(dyn);
            AddDynamic(dyn);
        }

        /// <summary>
        /// The position is scaled into tile units and then clamped, so points outside the bounds
        /// fall into border tiles and the index never leaves the grid. For example, -0.5 clamps to
        /// 0 and 12.3 with Width 10 clamps to 9, then both truncate.
        /// </summary>
        private void GetTile(Vector2 WorldPos, out int x, out int y)
        {
            Vector2 pos = m_WorldToLocal * (WorldPos - m_Bounds.Min);
            x = (int)MathHelper.Clamp(pos.X, 0, m_Width - 1);
            y = (int)MathHelper.Clamp(pos.Y, 0, m_Height - 1);
        }

        /// <summary>
        /// Results are appended to CollisionList, which is never cleared, so contacts from earlier
        /// calls remain. A dynamic is tested only when the tile of its centre lies in this query's
        /// tile range.
        /// </summary>
        public void Collide(Circle2D Sph, object Me, List<Collision2D> CollisionList)
        {
            Box2D bBox = new Box2D(Sph);
            int x1, y1;
            GetTile(bBox.Min, out x1, out y1);
            int x2, y2;
            GetTile(bBox.Max, out x2, out y2);

            if (x1 < 0)
                x1 = 0;
            if (y1 < 0)
                y1 = 0;
            if (y2 >= m_Height)
                y2 = m_Height - 1;
            if (x2 >= m_Width)
                x2 = m_Width - 1;

            // Both tile bounds are inclusive, so a circle whose box sits inside one tile scans
            // exactly that tile.
            for (int y = y1; y <= y2; y++)
            {
                for (int x = x1; x <= x2; x++)
                {
                    List<LineSegment2D> stList = m_Grid[x + y * m_Width].m_Static;
                    foreach (LineSegment2D seg in stList)
                    {
                        float segfloat;
                        float sqrDist = Distance2D.SqrDist(Sph.Origin, seg, out segfloat);

                        if (sqrDist < Sph.SqrRadius)
                        {
                            Vector2 CollPos = seg.Point(segfloat);
                            Vector2 Normal = Sph.Origin - CollPos;
                            Normal.Normalize();
                            // The depth is the radius minus the distance. Example: radius 2 with
                            // squared distance 2.25 passes because 2.25 < 4, and the depth is 2 -
                            // 1.5 = 0.5.
                            CollisionList.Add(new Collision2D(CollPos, Normal, Sph.Radius - (float)Math.Sqrt((double)sqrDist)));
                        }
                    }

                    List<CollisionDynamic2D> dynList = m_Grid[x + y * m_Width].m_Dynamic;
                    foreach (CollisionDynamic2D dyn in dynList)
                    {
                        // A reference comparison that skips colliders owned by the querying
                        // object.
                        if (dyn.Body != Me)
                        {
                            switch (dyn.Type)
                            {
                                case CollisionDynamic2DType.Circle:
                                    {
                                        float sqrDist = Distance2D.SqrDist(dyn.Circle.Origin, Sph.Origin);

                                        // The squared distance is compared with the squared sum of
                                        // the radii. For radii 1 and 2 with centres 2 apart: 4 < 9
                                        // is a hit, the depth is 3 - 2 = 1, and the contact point
                                        // is the midpoint of the centres whatever the radii.
                                        if (sqrDist < (Sph.Radius + dyn.Circle.Radius) * (Sph.Radius + dyn.Circle.Radius))
                                        {
                                            Vector2 Mid = (Sph.Origin + dyn.Circle.Origin) * 0.5f;

                                            Vector2 Normal = Sph.Origin - dyn.Circle.Origin;
                                            Normal.Normalize();
                                            CollisionList.Add(new Collision2D(Mid, Normal, Sph.Radius + dyn.Circle.Radius - (float)Math.Sqrt((double)sqrDist)));
                                        }
                                        break;
                                    }
                                case CollisionDynamic2DType.SegList:
                                    {
                                        // This is the same closest-point test used for static
                                        // segments.
                                        foreach (LineSegment2D seg in dyn.SegList)
                                        {
                                            float segfloat;
                                            float sqrDist = Distance2D.SqrDist(Sph.Origin, seg, out segfloat);

                                            if (sqrDist < Sph.SqrRadius)
                                            {
                                                Vector2 CollPos = seg.Point(segfloat);
                                                Vector2 Normal = Sph.Origin - CollPos;
                                                Normal.Normalize();
                                                CollisionList.Add(new Collision2D(CollPos, Normal, Sph.Radius - (float)Math.Sqrt((double)sqrDist)));
                                            }
                                        }

                                        break;
                                    }
                            }
                        }
                    }
                }
            }
        }

        int m_Width;
        int m_Height;
        Box2D m_Bounds;
        Vector2 m_WorldToLocal;
        CollisionTile2D[] m_Grid;
    }
}
