/*
 * Builds a 2D collision world for a room from line segments. It adds a segment on every tile edge
 * where the two neighbours differ in passability, so open-to-open and wall-to-wall edges add
 * nothing. It also walls all four outer edges of the map. Each segment is added with the
 * world-space centre of the tile it belongs to, and all positions go through the wave space's
 * tile-to-world mapping. GroundTypes.Ground must be initialised, because passability comes from
 * that table.
 */
using Microsoft.Xna.Framework;
using LorvoTec.Collision;
using waveroom;

namespace blindgirl.Game
{
    class WaveMapCollision
    {
		public static void CreateWorld(WaveRoom Room, WaveSpace Space, CollisionWorld2D world)
		{
        	GroundType[] GroundTypeCol = GroundTypes.Ground.FieldMapCol;

            // Simulation walls
            for (int y = 0; y < Room.Height; y++)
            {
                for (int x = 0; x < Room.Width; x++)
                {
                    // The centre of tile (x,y) is passed as each segment's origin.
                    Vector2 origin = Space.TileToWorld(new Vector2((float)x, (float)y) + new Vector2(0.5f, 0.5f));

                    // vertical walls
                    if ((x < Room.Width - 1) && (GroundTypeCol[Room.GetTile(x, y)].pass != GroundTypeCol[Room.GetTile(x + 1, y)].pass))
                    {
                        // The shared edge between columns x and x+1 is the line at x+1. If tile
                        // (2,3) passes and (3,3) does not, the segment runs from (3,3) to (3,4) in
                        // tile units.
                        Vector2 A = Space.TileToWorld(new Vector2(x + 1, y));
                        Vector2 B = Space.TileToWorld(new Vector2(x + 1, y + 1));
                        world.AddSegment(origin, new LineSegment2D(A, B));
                    }

                    // horizontal walls
                    if ((y < Room.Height - 1) && (GroundTypeCol[Room.GetTile(x, y)].pass != GroundTypeCol[Room.GetTile(x, y + 1)].pass))
                    {
                        // The shared edge between rows y and y+1 runs along y+1 from x to x+1.
                        Vector2 A = Space.TileToWorld(new Vector2(x, y + 1));
                        Vector2 B = Space.TileToWorld(new Vector2(x + 1, y + 1));
                        world.AddSegment(origin, new LineSegment2D(A, B));
                    }
                }
            }

			// add walls along the edges of the map to sim the girls border
            for (int y = 0; y < Room.Height; y++)
        	{
				// The left and right map borders, one segment per row, are added whatever the
				// tiles are.
				Vector2 fromA = Space.TileToWorld(new Vector2(0, y));
				Vector2 toA = Space.TileToWorld(new Vector2(0, y+1));
				Vector2 originA = Space.TileToWorld(new Vector2(0, y) + new Vector2(0.5f, 0.5f));
				world.AddSegment(originA, new LineSegment2D(fromA, toA));

				Vector2 fromB = Space.TileToWorld(new Vector2(Room.Width, y));
				Vector2 toB = Space.TileToWorld(new Vector2(Room.Width, y+1));
				// The right border segment is tied to the centre of the last column's tile.
				Vector2 originB = Space.TileToWorld(new Vector2(Room.Width-1, y) + new Vector2(0.5f, 0.5f));
				world.AddSegment(originB, new LineSegment2D(fromB, toB));
        	}

            for (int x = 0; x < Room.Width; x++)
        	{
				// The top and bottom map borders, one segment per column.
				Vector2 fromA = Space.TileToWorld(new Vector2(x, 0));
				Vector2 toA = Space.TileToWorld(new Vector2(x+1, 0));
				Vector2 originA = Space.TileToWorld(new Vector2(x, 0) + new Vector2(0.5f, 0.5f));
			    world.AddSegment(originA, new LineSegment2D(fromA, toA));

				Vector2 fromB = Space.TileToWorld(new Vector2(x, Room.Height));
				Vector2 toB = Space.TileToWorld(new Vector2(x+1, Room.Height));
           		Vector2 originB = Space.TileToWorld(new Vector2(x, Room.Height-1) + new Vector2(0.5f, 0.5f));
				world.AddSegment(originB, new LineSegment2D(fromB, toB));
			}
		}
	}
}
