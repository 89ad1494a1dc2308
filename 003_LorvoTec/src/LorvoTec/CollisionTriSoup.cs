/*
 * Builds a uniform grid over the XZ extent of a set of triangles so that sphere and line-segment
 * queries test only the triangles in nearby cells. Callers must run Start, then AddTriangle for
 * each triangle, then FinaliseStructure once. FinaliseStructure sizes the grid from the bounding
 * box, copies the triangles into an array and records each triangle's index in every cell its own
 * box touches, then drops the staging list. Both Collide overloads map query points to cells
 * through GetTile, skip cells rejected by TestInside and test the listed triangles with
 * Distance.SqrDistance. The Y axis plays no part in choosing cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace LorvoTec
{
    /// <summary>
    /// Per-cell list of indices into m_Triangles; a null Indices array means an empty cell.
    /// </summary>
    public struct CollisionTriSoupEntry
    {
        public int[] Indices;

        /// <summary>
        /// Grows the array by exactly one slot per call and copies the old entries, so its length
        /// always equals the number of indices added. Because this struct replaces its own array,
        /// it must be called on the array element in place, as m_CheckerBoard[i,j].AddIndex does;
        /// calling it on a copy would leave the stored cell unchanged.
        /// </summary>
        public void AddIndex(int Index)
        {
            if (Indices == null)
                Indices = new int[1];
            else
            {
                // resize array
                int[] OldIndices = Indices;
                Indices = new int[OldIndices.Length + 1];
                for( int i=0;i<OldIndices.Length;i++)
                    Indices[i] = OldIndices[i];
            }

            // add into last element of new size array
            Indices[Indices.Length - 1] = Index;
        }
    }


    public class CollisionTriSoup
    {
        /// <summary>
        /// Filled by FinaliseStructure in insertion order; cell entries hold indices into this
        /// array.
        /// </summary>
        Triangle[] m_Triangles;
        /// <summary>
        /// Sized one larger than m_Width and m_Height on each axis, because a point at the exact
        /// maximum bound maps to index 16.
        /// </summary>
        CollisionTriSoupEntry[,] m_CheckerBoard;

        BoundingBox m_Bounds;
        int m_Width;
        int m_Height;
        /// <summary>
        /// Cell size along X; m_HeightSide is the same along Z, not Y.
        /// </summary>
        float m_WidthSide;
        float m_HeightSide;

        /// <summary>
        /// Staging list used only between Start and FinaliseStructure, which sets it to null.
        /// </summary>
        ArrayList m_TriangleList;

        public void Start()
        {
            m_TriangleList = new ArrayList();
        }

        public void AddTriangle(Triangle tri)
        {
            // arraylist
            m_TriangleList.Add(tri);
        }

        /// <summary>
        /// Example: if the triangles span X 0..32 and Z 0..64, each cell is 2 by 4 units. A
        /// triangle whose box runs from X 3 to 5 and Z 1 to 9 then lands in cells X 1..2, Z 0..2.
        /// </summary>
        public void FinaliseStructure()
        {
            // Create bounds
            Vector3[] Points = new Vector3[m_TriangleList.Count * 3];

            for (int i = 0; i < m_TriangleList.Count; i++)
            {
                Points[i * 3] = ((Triangle)m_TriangleList[i]).GetPoint(0, 0);
                Points[i * 3 + 1] = ((Triangle)m_TriangleList[i]).GetPoint(0, 1);
                Points[i * 3 + 2] = ((Triangle)m_TriangleList[i]).GetPoint(1, 0);
            }

            // The box around the whole soup defines the grid origin that GetTile uses, so it must
            // exist before any triangle is placed.
            m_Bounds = BoundingBox.CreateFromPoints(Points);

            // Create checkerboard
            Vector3 Size = m_Bounds.Max - m_Bounds.Min;

            // The grid is fixed at 16 by 16 cells whatever the triangle count or extent.
            m_Width = 16;
            m_Height = 16;

            m_CheckerBoard = new CollisionTriSoupEntry[m_Width + 1, m_Height + 1];
            m_Triangles = new Triangle[m_TriangleList.Count];

            m_WidthSide = Size.X / m_Width;
            m_HeightSide = Size.Z / m_Height;

            Points = new Vector3[3];

            int TriangleIndex = 0;
            foreach (Triangle Tri in m_TriangleList)
            {
                m_Triangles[TriangleIndex] = Tri;

                Points[0] = Tri.GetPoint(0, 0);
                Points[1] = Tri.GetPoint(0, 1);
                Points[2] = Tri.GetPoint(1, 0);

                // Each triangle is placed by its own axis-aligned box, so it may be listed in
                // cells it only passes near.
                BoundingBox Bounds = BoundingBox.CreateFromPoints(Points);

                int StartTileX, StartTileY;
                GetTile(Bounds.Min, out StartTileX, out StartTileY);

                int EndTileX, EndTileY;
                GetTile(Bounds.Max, out EndTileX, out EndTileY);

                // Inclusive range of cells; a triangle covering several cells has its index stored
                // in each one, so queries must skip repeats.
                for ( int i=StartTileX;i<EndTileX+1;i++)
                    for( int j=StartTileY;j<EndTileY+1;j++)
                        m_CheckerBoard[i,j].AddIndex(TriangleIndex);

                TriangleIndex++;
            }

            // Staging list released; AddTriangle after this point would dereference null.
            m_TriangleList = null;
        }

        /// <summary>
        /// The cast truncates toward zero, so with minimum 0 and cell size 2, X 7 gives 3; a point
        /// up to one cell outside the minimum edge still gives 0, and farther points give negative
        /// indices.
        /// </summary>
        void GetTile(Vector3 pos, out int x, out int y)
        {
            pos -= m_Bounds.Min;
            x = (int)(pos.X / m_WidthSide);
            y = (int)(pos.Z / m_HeightSide);
        }

        /// <summary>
        /// Accepts indices 0 to 15 on each axis; negative or oversized indices that GetTile returns
        /// for query shapes beyond the bounds are skipped.
        /// </summary>
        bool TestInside(int x, int y)
        {
            if (x < 0 || y < 0 || x > m_Width - 1 || y > m_Height - 1)
                return false;
            return true;
        }

        /// <summary>
        /// Tests the sphere's axis-aligned box against the grid and appends one Collision3D per
        /// touched triangle; CollisionList is only appended to, never cleared.
        /// </summary>
        public void Collide(Sphere Sph, List<Collision3D> CollisionList)
        {
            Vector3 SphMins = Sph.Origin - new Vector3(Sph.Radius, Sph.Radius, Sph.Radius);
            Vector3 SphMaxs = Sph.Origin + new Vector3(Sph.Radius, Sph.Radius, Sph.Radius);

            int StartTileX, StartTileY;
            GetTile(SphMins, out StartTileX, out StartTileY);

            int EndTileX, EndTileY;
            GetTile(SphMaxs, out EndTileX, out EndTileY);

            // For each tile that the sphere falls in, look through the triangle entries to test if colliding with any individual triangle
            List<int> Tested = new List<int>();
            for( int i=StartTileX;i<EndTileX+1;i++)
                for (int j = StartTileY; j < EndTileY + 1; j++)
                {
                    if (TestInside(i, j))
                    {
                        int[] IndexList = m_CheckerBoard[i, j].Indices;
                        if (IndexList == null)
                            continue;
                        for (int k = 0; k < IndexList.Length; k++)
                        {
                            if (Tested.Contains(IndexList[k]))
                                continue;
                            Tested.Add(IndexList[k]);
                            float Ut, Vt;
                            float Out = Distance.SqrDistance(Sph.Origin, m_Triangles[IndexList[k]], out Ut, out Vt);
                            // Out is a squared distance, so it is compared with the squared
                            // radius; a sphere whose distance exactly equals its radius does not
                            // count.
                            if (Out < Sph.SqrRadius)
                            {
                                Collision3D Col = new Collision3D();
                                Vector3 Pos = m_Triangles[IndexList[k]].GetPoint(Ut, Vt);
                                // The normal runs from the closest triangle point toward the
                                // sphere centre. The third value is the overlap: radius 2 with
                                // squared distance 1 gives 2 - 1 = 1.
                                Vector3 Normal = Sph.Origin - Pos;
                                Normal.Normalize();
                                Col = new Collision3D(Pos, Normal, Sph.Radius - (float)Math.Sqrt(Out));

                                CollisionList.Add(Col);
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Walks the grid cells crossed by the line from the start to the end of the segment with
        /// Bresenham's integer line algorithm, tests the triangles in each cell and keeps the
        /// smallest segment parameter of any hit. The parameter runs from 0 at Origin to 1 at
        /// Origin + Direction; a hit at exactly 1 is not reported.
        /// </summary>
        public bool Collide(LineSegment seg, out Collision3D col)
        {
            bool Collided = false;
            col = new Collision3D();

            // to find line from start, to end
            int x0, y0;
            GetTile(seg.Origin, out x0, out y0);
            int x1, y1;
            GetTile(seg.Origin + seg.Direction, out x1, out y1);

            // For steep lines the axes are swapped so the loop always steps along the longer axis,
            // and the endpoints are swapped so x rises. Cells may therefore be visited from end to
            // start, which does not change the result because MinDist keeps the smallest hit
            // whatever the order.
            bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);
            int temp;
            if (steep)
            {
                temp = x0;
                x0 = y0;
                y0 = temp;
                temp = x1;
                x1 = y1;
                y1 = temp;
            }
            if (x0 > x1)
            {
                temp = x0;
                x0 = x1;
                x1 = temp;
                temp = y0;
                y0 = y1;
                y1 = temp;
            }
            int dx = x1 - x0;
            int dy = Math.Abs(y1 - y0);
            // Trace for cells (0,0) to (4,2): dx is 4, dy is 2 and error starts at -2, and the
            // visited cells are (0,0), (1,1), (2,1), (3,2), (4,2); each cell is recorded before y
            // advances.
            int error = -(dx + 1) / 2;
            int ystep;
            int y = y0;
            if (y0 < y1) ystep = 1; else ystep = -1;
            float MinDist = 1.0f;
            for (int x = x0; x < x1+1; x++)
            {
                int newx, newy;
                if(steep)
                {
                    newx = y;
                    newy = x;
                }
                else
                {
                    newx = x;
                    newy = y;
                }
                error += dy;
                if (error >= 0)
                {
                    y += ystep;
                    error -= dx;
                }

                if (TestInside(newx, newy))
                {
                    int[] IndexList = m_CheckerBoard[newx, newy].Indices;
                    for (int j = 0; IndexList != null && j < IndexList.Length; j++)
                    {
                        float Ut, Vt, Testx;
                        float Out = Distance.SqrDistance(seg, m_Triangles[IndexList[j]], out Testx, out Ut, out Vt);
                        // A squared distance under 0.01, that is a distance under 0.1, counts as
                        // the segment touching the triangle.
                        if (Out < 0.01f)
                            if (Testx < MinDist)
                                MinDist = Testx;

                    }

                    // Once a hit exists, col is rebuilt after every later cell, so the final col
                    // reflects the nearest hit over all visited cells.
                    if (MinDist < 1.0f)
                    {
                        Vector3 pos = seg.Point(MinDist);
               
                        // The normal is the reverse of the segment direction, not the triangle's
                        // surface normal, and the third value is the segment parameter, not a
                        // distance.
                        Vector3 Normal = -seg.Direction;
                        Normal.Normalize();
                        col = new Collision3D(pos, Normal, MinDist);
                        
                        Collided = true;
                    }
                }
            }
            
            return Collided;
        }

    }
}
