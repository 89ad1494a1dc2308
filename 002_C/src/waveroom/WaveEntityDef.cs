using System;
using System.Collections.Generic;
using System.Linq;
using LorvoTec;
using Microsoft.Xna.Framework;

namespace waveroom
{
	// Base WaveEntityDef. All entities defined in the level editor as placed into the level are defined here with their
	// properties. These are added into a level's entity def collection in WaveRoom
	public class WaveEntityDef 
	{
		private int m_ID;
		protected WaveEntityDefType m_EntityType;
		
		// TilePosition in game in base units
		private Vector2 m_TilePosition;
		
		public WaveEntityDef()
		{
		}
		
		// Setter for ID, used when added to a level in a way that we can guarantee an ID is always unique
		public void SetID(int id)
		{
			m_ID = id;
		}
		
		// Copies data from one entity def to another entity def (both of which will be the same class type).
		public virtual void CopyData(WaveEntityDef Rhs)
		{
			// Only the type is copied here. ID and TilePosition stay as they are on the target.
			m_EntityType = Rhs.EntityType;
		}

		public int ID 
		{
			get { return m_ID; }
			// The ID setter discards the value. SetID or Load is the only way to change it.
			set { }
		}
		
		public WaveEntityDefType EntityType
		{
			get { return m_EntityType; }
			// The setter discards the value. The type comes from the constructor or from Load.
			set { }
		}
		
		public Vector2 TilePosition
		{
			get { return m_TilePosition; }
			set { m_TilePosition = value; }
		}
		
		// Derived ones SHOULD call this first. Saves the information of this entity to a node collection
		public virtual void Save(PropertyNode Parent)
		{
			// LoadCollection recreates the def from this name with Type.GetType. Without an
			// assembly qualifier that only searches this assembly and mscorlib. Renaming or moving
			// a class stops saved levels from loading it.
			Parent.AddStringChild("ClassName", GetType().FullName);
			Parent.AddIntChild("ID", ID);
			Parent.AddStringChild("Type", m_EntityType.ToString());
			
			PropertyNode Position = new PropertyNode();
			Position.SetName("TilePosition");
			Position.SetVector2(m_TilePosition);
			Parent.AddChild(Position);
		}
		
		// Load from a property node; should call the base first
		public virtual void Load(PropertyNode Parent)
		{
			PropertyNode Node = Parent.FindChildByName("ID");
			if (Node != null)
			{
				m_ID = Node.GetInt();
			}
			
			Node = Parent.FindChildByName("Type");
			if (Node != null)
			{
				// Enum.Parse is case-sensitive here and throws on a name that is not a member. The
				// value from the file overrides the type the constructor set.
				m_EntityType = (WaveEntityDefType)Enum.Parse(typeof(WaveEntityDefType), Node.GetString(), false);
			}
			
			Node = Parent.FindChildByName("TilePosition");
			if (Node != null)
			{
				m_TilePosition = Node.GetVector2();
			}
		}
		
		/// <summary>
		/// Only children named "WaveEntityDef" are read. Ones with no ClassName, or a name that
		/// does not resolve, are skipped silently. Items are appended and the list is not cleared.
		/// </summary>
		public static void LoadCollection(List<WaveEntityDef> Items, PropertyNode Node)
		{
			foreach (PropertyNode Child in Node.Children())
			{
				if (Child.GetName() == "WaveEntityDef")
				{
					PropertyNode ClassName = Child.FindChildByName("ClassName");
					if (ClassName != null) 
					{
						Type DefType = Type.GetType(ClassName.GetString());
						if (DefType != null)
						{
							// This needs a public parameterless constructor, which sets defaults
							// for any fields the file lacks. A type that does not derive from
							// WaveEntityDef throws at the cast.
							WaveEntityDef Def = (WaveEntityDef)Activator.CreateInstance(DefType);
							Def.Load(Child);
							Items.Add(Def);
						}
					}
				}
			}
		}
	};
	
	// Entity def for things using a texture only, that isn't an actual thing the player will interact with.
	public class WaveEntityIconDef : WaveEntityDef
	{
		private float m_Rotation;
		private float m_Size;
		private String m_TextureName;
		
		public WaveEntityIconDef() : base()
		{
			// Rotation defaults to 0 and size to 1.
			m_Size = 1;
			m_TextureName = "";
			m_EntityType = WaveEntityDefType.Icon;
		}
		
		// Copy all of the information from another version of this class
		public override void CopyData(WaveEntityDef oRhs)
		{
			base.CopyData(oRhs);
			// The cast throws if oRhs is a different class. Both defs must be the same type.
			WaveEntityIconDef Rhs = (WaveEntityIconDef)oRhs;
			
			m_Rotation = Rhs.Rotation;
			m_TextureName = Rhs.TextureName;
			m_Size = Rhs.Size;
		}
		
		public String TextureName
		{
			get { return m_TextureName; }
			set { m_TextureName = value; }
		}
		
		public float Rotation
		{
			get { return m_Rotation; }
			set { m_Rotation = value; }
		}
		
		public float Size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}
		
		// Save the information for this entity def
		public override void Save(PropertyNode Parent)
		{
			base.Save(Parent);
			
			Parent.AddStringChild("TextureName", m_TextureName);
			Parent.AddFloatChild("Rotation", m_Rotation);
			Parent.AddFloatChild("Size", m_Size);
		}
		
		// Load this entity def
		public override void Load(PropertyNode Parent)
		{
			base.Load(Parent);
			
			PropertyNode Node = Parent.FindChildByName("TextureName");
			if (Node != null)
			{
				m_TextureName = Node.GetString();
			}
			
			Node = Parent.FindChildByName("Rotation");
			if (Node != null)
			{
				m_Rotation = Node.GetFloat();
			}
			
			Node = Parent.FindChildByName("Size");
			if (Node != null)
			{
				m_Size = Node.GetFloat();
			}
		}
	};
	
	// Entity def for a level trigger.  This is a level exit a player can walk into
	public class WaveEntityLevelTriggerDef : WaveEntityIconDef
	{
		private String m_LevelName;
		private int m_NoteID;
		
		public WaveEntityLevelTriggerDef() : base()
		{
			// The base constructor sets Icon first, and this line overrides it.
			m_EntityType = WaveEntityDefType.LevelTrigger;
		}
		
		// Copy all of the information from another version of this class
		public override void CopyData(WaveEntityDef oRhs)
		{
			base.CopyData(oRhs);
			WaveEntityLevelTriggerDef Rhs = (WaveEntityLevelTriggerDef)oRhs;
			
			m_LevelName = Rhs.LevelName;
			m_NoteID = Rhs.NoteID;
		}
		
		public String LevelName
		{
			get { return m_LevelName; }
			set { m_LevelName = value; }
		}
		
		public int NoteID
		{
			get { return m_NoteID; }
			set { m_NoteID = value; }
		}
		
		public override void Save(PropertyNode Parent)
		{
			base.Save(Parent);
			Parent.AddStringChild("LevelName", m_LevelName);
			Parent.AddIntChild("NoteID", m_NoteID);
		}
		
		public override void Load(PropertyNode Parent)
		{
			base.Load(Parent);
			PropertyNode Node = Parent.FindChildByName("LevelName");
			if (Node != null) 
			{
				m_LevelName = Node.GetString();
			}
			Node = Parent.FindChildByName("NoteID");
			if (Node != null) 
			{
				m_NoteID = Node.GetInt();
			}
		}	
	};
	
	// Entity def for an arbitrary decal, that has no other functionality (at present)
	public class WaveEntityDecalDef : WaveEntityIconDef
	{
		private DecalType m_DecalType = DecalType.WaveIlluminated;	// Which decal
		
		public WaveEntityDecalDef() : base()
		{
			m_EntityType = WaveEntityDefType.Decal;
		}
		
		// Copy all of the information from another version of this class
		public override void CopyData(WaveEntityDef oRhs)
		{
			base.CopyData(oRhs);
			WaveEntityDecalDef Rhs = (WaveEntityDecalDef)oRhs;
			
			m_DecalType = Rhs.DecalType;
		}
		
		public DecalType DecalType
		{
			get { return m_DecalType; }
			set { m_DecalType = value; }
		}
		
	/*
		To derive from this, always override Save/Load passing to this, and generally inherit from waveentityicondef
	*/	
		public override void Save(PropertyNode Parent)
		{
			base.Save(Parent);
			
			Parent.AddStringChild("DecalType", m_DecalType.ToString());
		}
		
		
		public override void Load(PropertyNode Parent)
		{
			base.Load(Parent);
			PropertyNode Node = Parent.FindChildByName("DecalType");
			if (Node != null) 
			{
				// The parse is case-sensitive and throws on an unknown name. The decal type stays
				// WaveIlluminated when the node is absent.
				m_DecalType = (DecalType)Enum.Parse(typeof(DecalType), Node.GetString(), false);
			}
		}
			
	};

	// Def for a spawn thingy that spawns in a breakable wall strength I
	public class WaveEntityBreakableWallDef : WaveEntityDef
	{
		private int m_GroundTile;
		private Vector4 m_WaveColour;
		
		public WaveEntityBreakableWallDef() : base()
		{
			m_GroundTile = 0;
			m_EntityType = WaveEntityDefType.BreakableWall;
			
			// The colour defaults to opaque white.
			m_WaveColour = new Vector4(1,1,1,1);
		}
		
		// Copy all of the information from another version of this class
		public override void CopyData(WaveEntityDef oRhs)
		{
			base.CopyData(oRhs);
			WaveEntityBreakableWallDef Rhs = (WaveEntityBreakableWallDef)oRhs;
			
			m_GroundTile = Rhs.GroundTile;
			m_WaveColour = Rhs.WaveColour;
		}
		
		public int GroundTile
		{
			get { return m_GroundTile; }
			set { m_GroundTile = value; }
		}
		
		public Vector4 WaveColour
		{
			get { return m_WaveColour; }
			set { m_WaveColour = value; }
		}
		
		// State loading and saving
		public override void Save(PropertyNode Parent)
		{
			base.Save(Parent);
			
			Parent.AddIntChild("GroundTile", m_GroundTile);
			Parent.AddVector4Child ("WaveColour", m_WaveColour);
		}
		
		public override void Load(PropertyNode Parent)
		{
			base.Load(Parent);
			
			PropertyNode Node = Parent.FindChildByName("GroundTile");
			if (Node != null)
			{
				m_GroundTile = Node.GetInt();
			}
			
			Node = Parent.FindChildByName("WaveColour");
			if (Node != null)
			{
				m_WaveColour = Node.GetVector4();
			}
		}
	};
	
	// Def for a spawn thingy that spawns in a beast strength I
	public class WaveEntityBeastDef : WaveEntityDef
	{
		private Vector4 m_WaveColour;
		
		public WaveEntityBeastDef() : base()
		{
			m_EntityType = WaveEntityDefType.Beast;
			m_WaveColour = new Vector4(1,1,1,1);
		}
		
		/// <summary>
		/// Lets this class stand for another entity type. When loaded through LoadCollection the
		/// parameterless constructor runs instead, and the saved Type restores the type.
		/// </summary>
		public WaveEntityBeastDef(WaveEntityDefType Other)
		{	
			m_EntityType = Other;
			m_WaveColour = new Vector4(1,1,1,1);
		}
		
		
		// Copy all of the information from another version of this class
		public override void CopyData(WaveEntityDef oRhs)
		{
			base.CopyData(oRhs);
			WaveEntityBeastDef Rhs = (WaveEntityBeastDef)oRhs;
			m_WaveColour = Rhs.WaveColour;
		}

		public Vector4 WaveColour
		{
			get { return m_WaveColour; }
			set { m_WaveColour = value; }
		}
		
		// State loading and saving
		public override void Save(PropertyNode Parent)
		{
			base.Save(Parent);
			
			Parent.AddVector4Child ("WaveColour", m_WaveColour);
		}
		
		public override void Load(PropertyNode Parent)
		{
			base.Load(Parent);

			PropertyNode Node = Parent.FindChildByName("WaveColour");
			if (Node != null)
			{
				m_WaveColour = Node.GetVector4();
			}
		}
	};
}
