/*
 * Builds a room's collision segments in a CollisionWorld2D. Wherever two side-by-side or stacked
 * tiles differ in pass-through flag, a segment is added on their shared edge. A segment is also
 * added along every outer tile edge of the room. Tile coordinates go through Space.TileToWorld,
 * and each segment is added with the world centre of the tile it borders. GroundTypes.Ground.Init
 * must have run first.
 */
using Microsoft.Xna.Framework;

using LorvoTec.Collision;
using waveroom;

namespace blindgirl.Game
{
    class WaveMapCollision
    {
        static public void CreateWorld(WaveRoom Room, WaveSpace Space, CollisionWorld2D world)
        {
            GroundType[] Ground = GroundTypes.Ground.FieldMapCol;

            for (int y = 0; y < Room.Height; y++)
            {
                for (int x = 0; x < Room.Width; x++)
                {
                    // World position of this tile's centre, paired with each segment this tile
                    // owns.
                    Vector2 p = Space.TileToWorld(new Vector2(x, y) + new Vector2(0.5f, 0.5f));
          
                    // Right edge; the last column has no right neighbour. For tile (2, 1) the edge
                    // runs from tile point (3, 1) to (3, 2).
                    if ((x < Room.Width - 1) && (Ground[Room.GetTile(x, y)].pass != Ground[Room.GetTile(x + 1, y)].pass))
                    {
                        Vector2 v0 = Space.TileToWorld(new Vector2(x + 1, y));
                        Vector2 v1 = Space.TileToWorld(new Vector2(x + 1, y + 1));

                        world.AddSegment(p, new LineSegment2D(v0, v1));
                    }

                    // Bottom edge, from (x, y + 1) to (x + 1, y + 1); the last row has no tile
                    // below.
                    if ((y < Room.Height - 1) && (Ground[Room.GetTile(x, y)].pass != Ground[Room.GetTile(x, y + 1)].pass))
                    {
                        Vector2 v0 = Space.TileToWorld(new Vector2(x, y + 1));
                        Vector2 v1 = Space.TileToWorld(new Vector2(x + 1, y + 1));

                        world.AddSegment(p, new LineSegment2D(v0, v1));
                    }
                }
            }

            // borders.

            for (int y = 0; y < Room.Height; y++)
            {
                // Left and right room edges for this row, each paired with the centre of the tile
                // beside it.
                Vector2 v0, v1;
                
                v0 = Space.TileToWorld(new Vector2(0, y));
                v1 = Space.TileToWorld(new Vector2(0, y + 1));
                Vector2 p = Space.TileToWorld(new Vector2(0, y) + new Vector2(0.5f, 0.5f));
                world.AddSegment(p, new LineSegment2D(v0, v1));

                v0 = Space.TileToWorld(new Vector2(Room.Width, y));
                v1 = Space.TileToWorld(new Vector2(Room.Width, y + 1));
                p = Space.TileToWorld(new Vector2(Room.Width - 1, y) + new Vector2(0.5f, 0.5f));
                world.AddSegment(p, new LineSegment2D(v0, v1));                
            }

            for (int x = 0; x < Room.Width; x++)
            {
                // Top and bottom room edges for this column, each paired with the centre of the
                // tile beside it.
                Vector2 v0, v1;

                v0 = Space.TileToWorld(new Vector2(x, 0));
                v1 = Space.TileToWorld(new Vector2(x + 1, 0));
                Vector2 p = Space.TileToWorld(new Vector2(x, 0) + new Vector2(0.5f, 0.5f));
                world.AddSegment(p, new LineSegment2D(v0, v1));

                v0 = Space.TileToWorld(new Vector2(x, Room.Height));
                v1 = Space.TileToWorld(new Vector2(x + 1, Room.Height));
                p = Space.TileToWorld(new Vector2(x, Room.Height - 1) + new Vector2(0.5f, 0.5f));
                world.AddSegment(p, new LineSegment2D(v0, v1));
            }
        }
    }
}
