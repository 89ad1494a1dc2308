/*
 * Holds the tile catalogue, room exits, rooms and the links between rooms, and writes and reads
 * rooms and links through PropertyNode trees. WaveRoomTile keeps a static table of tile kinds
 * built once by Construct, and a Remap array turns sparse tile IDs into list indices, so Construct
 * must run before Tile is used. WaveRoom stores a row-major grid of tile IDs, its exits, its
 * entity defs and a packed vector of wave settings. WaveRoomLink joins an exit in one room to an
 * exit in another. It saves room IDs rather than rooms, so the rooms must be loaded before the
 * links that refer to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using LorvoTec;
using Microsoft.Xna.Framework;

namespace waveroom
{
	public class WaveRoomTile
	{
		public int ID;
		public bool PassThrough;
		public string TextureName;
		public Vector4 Colour;
		public string Name;
		
		/// <summary>
		/// Maps a tile ID (0–255) to its index in List. After Construct, any ID without a catalogue
		/// entry maps to 0, which is the first entry, "Ground".
		/// </summary>
		public static int[] Remap = new int[256];
		public static List<WaveRoomTile> List;
		
		public WaveRoomTile(int nID, bool pass, string Texture, Vector4 col, string name)
		{
			ID = nID;
			PassThrough = pass;
			TextureName = Texture;
			Colour = col;
			Name = name;
		}
		
		/// <summary>
		/// Two-step lookup, with id in 0–255: for example, Tile(21) reads Remap[21] = 10, and
		/// List[10] is "Red Standard". An unlisted ID such as 5 gives index 0.
		/// </summary>
		public static WaveRoomTile Tile(int id)
		{
			return List[Remap[id]];
		}

		/// <summary>
		/// Only the first call builds the table, because later calls find List already set and
		/// change nothing.
		/// </summary>
		public static void Construct()
		{
			if (List == null)
			{
				List = new List<WaveRoomTile>();
				
				Vector4 DefaultColour = new Vector4(1,1,1,1);
//!#>TILEIDS
//THIS IS CODEGENED - DO NOT MODIFY
				List.Add ( new WaveRoomTile(0, true, "walls\\wall_solid", new Vector4(0,0,0,1), "Ground"));
				List.Add ( new WaveRoomTile(1, false, "walls\\wall_solid", DefaultColour, "Solid Wall"));
				List.Add ( new WaveRoomTile(8, false, "walls\\wall_glass", new Vector4(0,1,1,0), "Glass Wall"));
				List.Add ( new WaveRoomTile(9, true, "walls\\wall_solid", new Vector4(0.2f,0,0,1), "Pit"));
				List.Add ( new WaveRoomTile(10, false, "walls\\wall_slit", DefaultColour, "Slit"));
				List.Add ( new WaveRoomTile(11, false, "walls\\wall_slit_v", DefaultColour, "Slit_v"));
				List.Add ( new WaveRoomTile(12, false, "walls\\wall_slit2", DefaultColour, "Slit2"));
				List.Add ( new WaveRoomTile(13, false, "walls\\wall_slit2_v", DefaultColour, "Slit2_v"));
				List.Add ( new WaveRoomTile(16, false, "walls\\wall_default", DefaultColour, "Fancy Pants"));
			
				List.Add ( new WaveRoomTile(20, true, "walls\\wall_red_weak", DefaultColour, "Red Weak"));
				List.Add ( new WaveRoomTile(21, true, "walls\\wall_red_standard", DefaultColour, "Red Standard"));
				List.Add ( new WaveRoomTile(22, true, "walls\\wall_red_tough", DefaultColour, "Red Tough"));
				
				List.Add ( new WaveRoomTile(30, true, "walls\\wall_green_weak", DefaultColour, "Green Weak"));
				List.Add ( new WaveRoomTile(31, true, "walls\\wall_green_standard", DefaultColour, "Green Standard"));
				List.Add ( new WaveRoomTile(32, true, "walls\\wall_green_tough", DefaultColour, "Green Tough"));
				
				List.Add ( new WaveRoomTile(40, true, "walls\\wall_blue_weak", DefaultColour, "Blue Weak"));
				List.Add ( new WaveRoomTile(41, true, "walls\\wall_blue_standard", DefaultColour, "Blue Standard"));
				List.Add ( new WaveRoomTile(42, true, "walls\\wall_blue_tough", DefaultColour, "Blue Tough"));

//!<#
				
				for (int i = 0; i < 256; ++i)
				{
					// Clears every slot first, so that IDs not in the catalogue fall back to index
					// 0.
					Remap[i] = 0;
				}
				
				for (int i = 0; i < List.Count; ++i)
				{
					// Records each entry's list position under its own ID, which makes the sparse
					// IDs (0, 1, 8, 9, 10…) reachable by direct indexing.
					Remap[List[i].ID] = i;
				}
				
				
			}
		}
	}
	
	/// <summary>
	/// An exit marker on tile X,Y; a new exit's type is Link until it is set.
	/// </summary>
	public class WaveRoomExit
	{
		public WaveRoomExitType Type;
		public int X;
		public int Y;

		public WaveRoomExit()
		{
			Type = WaveRoomExitType.Link;
		}
		
		public void Save(PropertyNode Parent)
		{
			Parent.AddStringChild("Type", Type.ToString());
			Parent.AddIntChild("X", X);
			Parent.AddIntChild("Y", Y);
		}
		
		/// <summary>
		/// Any missing child keeps the current value. The type name is parsed ignoring case, and
		/// Enum.Parse throws if the name is not one of the enum's members.
		/// </summary>
		public void Load(PropertyNode Parent)
		{
			PropertyNode Node = Parent.FindChildByName("X");
			if (Node != null)
			{
				X = Node.GetInt();
			}
			
			Node = Parent.FindChildByName("Y");
			if (Node != null)
			{
				Y = Node.GetInt();
			}
			
			Node = Parent.FindChildByName("Type");
			if (Node != null)
			{
				Type = (WaveRoomExitType)Enum.Parse(typeof(WaveRoomExitType), Node.GetString(), true);
			}
		}
		
		/// <summary>
		/// Two exits are equal only when the type and both coordinates all match.
		/// </summary>
		public bool IsEqualTo(WaveRoomExit rhs)
		{
			if (Type != rhs.Type)
			{
				return false;
			}
			if (X != rhs.X)
			{
				return false;
			}
			if (Y != rhs.Y)
			{
				return false;
			}
			
			return true;
		}
	}
	
	public class WaveRoom
	{
		/// <summary>
		/// Scale from tile counts to editor-space units, used by BottomRight.
		/// </summary>
		public static float EditorScale = 4;
		/// <summary>
		/// Width and height, in tiles, of a newly constructed room.
		/// </summary>
		public const int EditorGrip = 16;
		
		private int m_ID;
		private int m_NextEntityID;
		private Vector4 m_WaveParameters;
		private Vector2 m_Position;
		
		private int m_Width;
		private int m_Height;
		/// <summary>
		/// Tile IDs stored row-major, so tile (x, y) sits at y * m_Width + x.
		/// </summary>
		private int[] m_Tiles;
		private List<WaveRoomExit> m_Exits;
		private List<WaveEntityDef> m_EntityDefs;
		
		private int m_TileSize;
		private bool m_DeadEnd;
		
		public WaveRoom()
		{
			m_TileSize = 32;
			m_NextEntityID = 1;
			m_DeadEnd = false;
			m_Width = EditorGrip;
			m_Height = EditorGrip;
			m_Tiles = new int[m_Width * m_Height];
			m_Exits = new List<WaveRoomExit>();
			m_EntityDefs = new List<WaveEntityDef>();
			// Packed as X = oscillation damp + 1, Y = oscillation damp, Z = propagation, W =
			// damping; the defaults correspond to OscilationDamp = 0.9999.
			m_WaveParameters = new Vector4(1.9999f,0.9999f,0.26f,0.982f);

		}
		
		/// <summary>
		/// Keeps at most one exit per tile: if an exit already sits at (x, y), only its type is
		/// replaced.
		/// </summary>
		public void AddExit(int x, int y, WaveRoomExitType Type)
		{
			foreach (WaveRoomExit Exit in m_Exits) 
			{
				if (Exit.X == x && Exit.Y == y) 
				{
					Exit.Type = Type;
					return;
				}
			}
			
			WaveRoomExit New = new WaveRoomExit();
			New.X = x;
			New.Y = y;
			New.Type = Type;
			m_Exits.Add(New);
		}
		
		/// <summary>
		/// Removes the first exit found at (x, y) and stops there. Only when no exit is on that
		/// tile does it remove the entity def on it instead.
		/// </summary>
		public void RemoveExit(int x, int y)
		{
			for (int i = 0; i < m_Exits.Count; ++i ) 
			{
				if (m_Exits[i].X == x && m_Exits[i].Y == y)
				{
					m_Exits.RemoveAt(i);
					return;
				}
			}
			
			WaveEntityDef Def = DefFromPos(x,y);
			if (Def != null)
			{
				m_EntityDefs.Remove(Def);
			}
		}
		
		/// <summary>
		/// Begins with the first exit, so the room needs at least one exit or the index throws. It
		/// then takes the last exit whose type is Begin, or Begin2 for the second player.
		/// </summary>
		public void GetStartPoint(out WaveRoomExit Start, bool P2)
		{
			Start = m_Exits[0];
			WaveRoomExitType ToLookFor = WaveRoomExitType.Begin;
			if (P2)
			{
				ToLookFor = WaveRoomExitType.Begin2;
			}
			
			foreach(WaveRoomExit Exit in m_Exits)
			{
				if (Exit.Type == ToLookFor)
				{
					Start = Exit;
				}
			}
		}
		
		// Adds the given entity definition at tile [x,y], giving it a new ID. If a definition is already there, that one is returned instead
		public WaveEntityDef CreateEntityDef(WaveEntityDef def, int x, int y)
		{
			// At most one def per tile: a def already on the tile is returned, and the one passed
			// in is not added.
			WaveEntityDef Def = DefFromPos(x,y);
			if (Def != null)
			{
				return Def;
			}

			// IDs come from a counter that Save and Load keep, so defs created after a reload do
			// not reuse earlier IDs.
			def.SetID(m_NextEntityID++);
			// Defs sit at tile centres, for example tile (3, 7) becomes (3.5, 7.5), which
			// DefFromPos truncates back to (3, 7).
			def.TilePosition = new Vector2(x, y) + new Vector2(0.5f, 0.5f);
			
			m_EntityDefs.Add(def);
			
			return def;
		}
		
		// Finds a entity def at a given position, relative to the origin of the level (in tile space)
		public WaveEntityDef DefFromPos(int x, int y)
		{
			foreach (WaveEntityDef Def in m_EntityDefs)
			{
				// The (int) cast truncates the centre position, so any def whose position lies
				// within the tile matches.
				if ((int)Def.TilePosition.X == x && (int)Def.TilePosition.Y == y)
				{
					return Def;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Needs an exact match of both coordinates and the type; an exit on the right tile but of
		/// another type does not count.
		/// </summary>
		public bool IsValidExit(WaveRoomExit exit)
		{
			foreach (WaveRoomExit ThisExit in m_Exits)
			{
				if (exit.X == ThisExit.X && exit.Y == ThisExit.Y && exit.Type == ThisExit.Type)
				{
					return true;
				}
			}
			return false;
		}
		
		public List<WaveRoomExit> Exits
		{
			get { return m_Exits; }
		}
		
		public List<WaveEntityDef> EntityDefs
		{
			get { return m_EntityDefs; }
		}
		
		public float Damping
		{
			get { return m_WaveParameters.W; }
			set { m_WaveParameters.W = value; }
		}
		
		public float Propagation
		{
			get { return m_WaveParameters.Z; }
			set { m_WaveParameters.Z = value; }
		}
		
		/// <summary>
		/// The getter derives the value from X only. Setting 0.5 stores X = 1.5 and Y = 0.5, and
		/// reading it back gives 1.5 - 1 = 0.5.
		/// </summary>
		public float OscilationDamp
		{
			get { return m_WaveParameters.X - 1; }
			set {
				m_WaveParameters.X = value + 1;
				m_WaveParameters.Y = value;
			}
		}
		
		public bool DeadEnd
		{
			get { return m_DeadEnd; }
			set { m_DeadEnd = value; }
		}

		/// <summary>
		/// Returns the packed vector described at m_WaveParameters.
		/// </summary>
		public Vector4 GetParams()
		{
			return m_WaveParameters;
		}
		
		private int GetOffset(int x, int y)
		{
			return y * m_Width + x;
		}
		
		/// <summary>
		/// Nothing here checks the range; IsInside tells whether (x, y) lies within Width and
		/// Height.
		/// </summary>
		public int GetTile(int x, int y)
		{
			return m_Tiles[y * m_Width + x];
		}

		public bool IsInside(int x, int y)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
			{
				return false;
			}
			return true;
		}
		
		public void SetTile(int x, int y, int Val)
		{
			m_Tiles[y * m_Width + x] = Val;
		}
		
		public int [] Tiles
		{
			get { return m_Tiles; }
		}
		
		public void SetID(int id)
		{
			m_ID = id;
		}
	
		public int ID
		{
			get { return m_ID; }
		}
		
		public Vector2 Position
		{
			get { return m_Position; }
			set { m_Position = value; }
		}
		
		public Vector2 BottomRight
		{
			// Position plus the room size scaled for the editor; a 16×16 room at scale 4 reaches
			// Position + (64, 64).
			get { return m_Position + new Vector2(m_Width, m_Height) * EditorScale; }
		}
		
		public int Width
		{
			get { return m_Width; }
		}
		
		public int Height
		{
			get { return m_Height; }
		}
		
		public int TileSize
		{
			get { return m_TileSize; }
		}
		
		// For certain tiles, it'll add an entity to the level's entity def collection to spawn in spawn points
		public void GenerateProceduralEntityDefs()
		{
			// Tiles 20–49 become breakable wall defs. The tens digit picks the colour table and
			// the units digit, mod 4, picks the entry in it. These defs are appended directly,
			// without CreateEntityDef's ID assignment or tile check, and each call appends again.
			Vector4[] StartingRedColours = { 
				new Vector4(100,0,0,0), 
				new Vector4(30,0,0,0), 
				new Vector4(7,0,0,0), 
				new Vector4(1,0,0,0) };
			Vector4[] StartingGreenColours = { 
				new Vector4(0,25,0,0), 
				new Vector4(0,5,0,0), 
				new Vector4(0,1,0,0), 
				new Vector4(0,1,0,0) };
			Vector4[] StartingBlueColours = { 
				new Vector4(0,0,100,0), 
				new Vector4(0,0,10,0), 
				new Vector4(0,0,1,0),
				new Vector4(0,0,1,0) };				
//!#>TILEIDS
//THIS IS CODEGENED - DO NOT MODIFY
			for (int x = 0; x < m_Width; ++x)
			{
				for (int y = 0; y < m_Height; ++y)
				{
					int Tile = m_Tiles[x + y * m_Width];
					
					// Covers IDs 20–49; tiles outside this range add nothing.
					if (Tile >= 20 && Tile < 50 )
					{
						WaveEntityBreakableWallDef Def = new WaveEntityBreakableWallDef();
						Def.TilePosition = new Vector2(x, y) + new Vector2(0.5f, 0.5f);
						
						// For example, tile 21 picks StartingRedColours[1] = (30,0,0,0), and tile
						// 42 picks StartingBlueColours[2] = (0,0,1,0).
						if (Tile < 30)
						{
							Def.WaveColour = StartingRedColours[(Tile-20) % 4];
						} else if (Tile < 40)
						{
							Def.WaveColour = StartingGreenColours[(Tile-30) % 4];
						} else {
							Def.WaveColour = StartingBlueColours[(Tile-40) % 4];
						}
						
						m_EntityDefs.Add(Def);
					}
				}
			}
//!<#

		}		
		/// <summary>
		/// Each exit is saved under "Exit" inside "Exits". Each def is saved under "WaveEntityDef"
		/// inside "EntityDefs", which is the child name that WaveEntityDef.LoadCollection looks
		/// for.
		/// </summary>
		public void Save(PropertyNode Root)
		{
			Root.AddIntChild("ID", m_ID);
			
			PropertyNode Position = new PropertyNode();
			Position.SetName ("Position");
			Position.SetVector2(m_Position);
			Root.AddChild(Position);
			
			Root.AddIntChild("Width", m_Width);
			Root.AddIntChild("Height", m_Height);
			Root.AddBoolChild("DeadEnd", m_DeadEnd);
			Root.AddIntChild("NextEntityID", m_NextEntityID);
			
			PropertyNode TileContainer = new PropertyNode();
			TileContainer.SetName("Tiles");
			// Only the flat array is written; Width and Height are saved separately so that Load
			// can restore the row length.
			TileContainer.SetIntArray(m_Tiles);
			Root.AddChild(TileContainer);
			
			PropertyNode WaveParamsContainer = new PropertyNode();
			WaveParamsContainer.SetName ("WaveParams");
			WaveParamsContainer.SetVector4(m_WaveParameters);
			Root.AddChild(WaveParamsContainer);
			
			PropertyNode ExitsContainer = new PropertyNode();
			ExitsContainer.SetName("Exits");
			Root.AddChild(ExitsContainer);
			foreach (WaveRoomExit Exit in m_Exits)
			{
				PropertyNode ExitData = new PropertyNode();
				ExitData.SetName("Exit");
				Exit.Save(ExitData);
				ExitsContainer.AddChild(ExitData);
			}
			
			PropertyNode EntityDefsContainer = new PropertyNode();
			EntityDefsContainer.SetName("EntityDefs");
			Root.AddChild(EntityDefsContainer);
			
			foreach(WaveEntityDef Def in m_EntityDefs)
			{
				PropertyNode DefData = new PropertyNode();
				DefData.SetName("WaveEntityDef");
				
				Def.Save(DefData);
				EntityDefsContainer.AddChild(DefData);
			}
		}
		
		/// <summary>
		/// Any missing child keeps the room's current value. Width, Height and Tiles are read
		/// independently, so the saved array length must equal Width * Height for the tile
		/// accessors to line up.
		/// </summary>
		public void Load(PropertyNode Root)
		{
			PropertyNode Node = Root.FindChildByName("Position");
			if (Node != null) 
			{
				m_Position = Node.GetVector2();
			}
			
			Node = Root.FindChildByName("ID");
			if (Node != null)
			{
				m_ID = Node.GetInt();
			}
			
			Node = Root.FindChildByName("DeadEnd");
			if (Node != null)
			{
				m_DeadEnd = Node.GetBool();
			}
			
			Node = Root.FindChildByName("NextEntityID");
			if (Node != null)
			{
				m_NextEntityID = Node.GetInt();
			}
			
			Node = Root.FindChildByName("Width");
			if (Node != null)
			{
				m_Width = Node.GetInt();
			}
			
			Node = Root.FindChildByName("Height");
			if (Node != null)
			{
				m_Height = Node.GetInt();
			}
			
			Node = Root.FindChildByName("WaveParams");
			if (Node != null)
			{
				m_WaveParameters = Node.GetVector4();
			}
			
			Node = Root.FindChildByName("Tiles");
			if (Node != null) 
			{
				m_Tiles = Node.GetIntArray();
			}
			
			Node = Root.FindChildByName("Exits");
			if (Node != null)
			{
				// Exits are appended without first clearing the list, while entity defs below are
				// cleared first; a freshly constructed room therefore ends up with exactly the
				// saved exits.
				foreach (PropertyNode ExitData in Node.Children())
				{
					WaveRoomExit Exit = new WaveRoomExit();
					Exit.Load(ExitData);
					m_Exits.Add(Exit);
				}
			}
			
			Node = Root.FindChildByName("EntityDefs");
			
			if (Node != null ) 
			{
				m_EntityDefs.Clear();
				WaveEntityDef.LoadCollection(m_EntityDefs, Node);
			}
		}
	}

		
	/// <summary>
	/// A connection from an exit in one room to an exit in another. It is one-way until changed,
	/// and it may carry a paired exit.
	/// </summary>
	public class WaveRoomLink 
	{
		private WaveRoom m_From;	
		private WaveRoomExit m_FromExit;
		private WaveRoom m_To;
		private WaveRoomExit m_ToExit;
		private bool m_OneWay;
		private bool m_Paired;
		private WaveRoomExit m_PairedExit;
			
		public WaveRoomLink()
		{
			m_OneWay = true;
			m_Paired = false;
		}
		
		/// <summary>
		/// Builds a fresh exit at (x, y) whose type stays Link.
		/// </summary>
		public void SetFrom(WaveRoom from, int x, int y)
		{
			m_From = from;
			m_FromExit = new WaveRoomExit();
			m_FromExit.X = x;
			m_FromExit.Y = y;
		}
		
		public void SetPaired( bool Flag, int x, int y)
		{
			m_Paired = Flag;
			m_PairedExit = new WaveRoomExit();
			m_PairedExit.X = x;
			m_PairedExit.Y = y;
		}
		
		public bool IsPaired()
		{
			return m_Paired;
		}
		
		public void SetTo(WaveRoom to, int x, int y)
		{
			m_To = to;
			m_ToExit = new WaveRoomExit();
			m_ToExit.X = x;
			m_ToExit.Y = y;
		}
		
		public void SetOneWay(bool Flag)
		{
			m_OneWay = Flag;
		}
		
		public bool IsOneWay()
		{
			return m_OneWay;
		}
		
		/// <summary>
		/// Compares the room ID and coordinates only, not the exit type. SetTo or Load must have
		/// set the room and exit first.
		/// </summary>
		public bool IsToExit(int id, int x, int y)
		{
			if (m_To.ID == id && m_ToExit.X == x && m_ToExit.Y == y)
			{
				return true;
			}
			return false;
		}
		
		public bool IsFromExit(int id, int x, int y)
		{
			if (m_From.ID == id && m_FromExit.X == x && m_FromExit.Y == y)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Rooms are saved as IDs, and PairedExit is only written when the link is paired.
		/// </summary>
		public void Save(PropertyNode Root)
		{
			Root.AddIntChild("FromID", m_From.ID);
			Root.AddIntChild("ToID", m_To.ID);
			Root.AddBoolChild("OneWay", m_OneWay);
			PropertyNode ExitData = new PropertyNode();
			ExitData.SetName ("FromExit");
			m_FromExit.Save(ExitData);
			Root.AddChild(ExitData);
			
			ExitData = new PropertyNode();
			ExitData.SetName ("ToExit");
			m_ToExit.Save(ExitData);
			Root.AddChild(ExitData);
			
			if (m_Paired)
			{
				ExitData = new PropertyNode();
				ExitData.SetName ("PairedExit");
				m_PairedExit.Save(ExitData);
				Root.AddChild(ExitData);
			}
		}
		
		/// <summary>
		/// Rooms must already hold loaded rooms, because IDs are matched against Room.ID. An ID
		/// with no match leaves From or To unset.
		/// </summary>
		public void Load(PropertyNode Root, List<WaveRoom> Rooms)
		{
			PropertyNode Node = Root.FindChildByName("FromID");
			if (Node != null)
			{
				int id = Node.GetInt();
				foreach(WaveRoom Room in Rooms)
				{
					if (Room.ID == id)
					{
						m_From = Room;
						break;
					}
				}
			}
			
			Node = Root.FindChildByName("ToID");
			if (Node != null)
			{
				int id = Node.GetInt();
				foreach(WaveRoom Room in Rooms)
				{
					if (Room.ID == id)
					{
						m_To = Room;
						break;
					}
				}
			}
			
			Node = Root.FindChildByName("FromExit");
			if (Node != null)
			{
				m_FromExit = new WaveRoomExit();
				m_FromExit.Load(Node);
			}
			
			Node = Root.FindChildByName("ToExit");
			if (Node != null)
			{
				m_ToExit = new WaveRoomExit();
				m_ToExit.Load(Node);
			}
			
			Node = Root.FindChildByName("PairedExit");
			if (Node != null)
			{
				// The presence of the PairedExit child is what marks the link as paired, which
				// mirrors Save writing it only when paired.
				m_Paired = true;
				m_PairedExit = new WaveRoomExit();
				m_PairedExit.Load(Node);
			}
			
			Node = Root.FindChildByName("OneWay");
			if (Node != null) 
			{
				m_OneWay = Node.GetBool();
			}
		}
		
		public WaveRoom From
		{
			get { return m_From; }
		}
		
		public WaveRoom To
		{
			get { return m_To; }
		}
		
		public WaveRoomExit FromExit
		{
			get { return m_FromExit; }
		}
		
		public WaveRoomExit PairedExit
		{
			get { return m_PairedExit; }
		}
		
		public WaveRoomExit ToExit
		{
			get { return m_ToExit; }
		}
	};
}
