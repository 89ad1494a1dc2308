/*
 * Base type for HUD elements. It holds placement, size, colour, draw order and enable and lock
 * flags, and offers empty virtual hooks for reset, update, draw, shutdown and input index that
 * subclasses fill in. Save writes the state as named children of a PropertyNode, and Load reads
 * back only the children it finds, so any that are absent keep their current values. Clone creates
 * an object of the same runtime type and fills it through CopyDataFrom; subclasses extend
 * CopyDataFrom by calling the base version first.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


//------------------------------------------------------------
namespace LorvoTec.Hud
{
//------------------------------------------------------------

public class HudItem
{
  private int m_ID = 0;
  private string m_Name;
  private string m_Group;
  private bool m_Enabled;
  private bool m_Locked;
  private Vector2 m_Position;
  private Vector2 m_Size;
  /// <summary>
  /// Stored as four floats from 0 to 1; subclasses read it directly, for example to scale alpha
  /// while drawing.
  /// </summary>
  protected Vector4 m_Colour;
  private float m_Zorder;

  //------------------------
  public HudItem()
  {
    m_Name = "";
    m_Colour = new Vector4(1, 1, 1, 1);
    m_Zorder = 1;
    m_Enabled = true;
    m_Locked = false;
  }

  //------------------------
  public void SetID(int id) {
    // The ID also becomes the starting draw order, so an item with ID 3 gets Zorder 3.
    m_ID = id;
    m_Zorder = id;
  }

  //------------------------
  //cloning
  public HudItem Clone()
  {
    Type type = this.GetType();
    // Every subclass needs a public parameterless constructor, because CreateInstance calls it.
    HudItem newitem = (HudItem)Activator.CreateInstance(type);
    newitem.CopyDataFrom(this);
    return newitem;
  }

  //------------------------
  public virtual void CopyDataFrom(HudItem Source)
  {
    // The ID is not copied, so a clone keeps 0 until SetID or Load gives it one.
    m_Position = Source.Position;
    m_Size = Source.Size;
    m_Colour = Source.m_Colour;
    m_Name = Source.m_Name;
    m_Zorder = Source.m_Zorder;
    m_Enabled = Source.m_Enabled;
    m_Locked = Source.m_Locked;
    m_Group = Source.m_Group;
  }

  //------------------------
  public Bounds2D Bounds {
    get { return new Bounds2D(m_Position, m_Position + m_Size); }
  }

  //------------------------
  public Rectangle Rect {
    get { return new Rectangle((int)m_Position.X, (int)m_Position.Y, (int)m_Size.X, (int)m_Size.Y); }
  }

  //------------------------
  public int ID {
    get { return m_ID; }
    // The setter ignores its value; the ID changes only through SetID or Load.
    set { }
  }
       
  //------------------------
  public string Name {
    get { return m_Name; }
    set { m_Name = value; }
  }

  //------------------------
  public string Group {
    get { return m_Group; }
    set { m_Group = value; }
  }

  //------------------------
  public Vector2 Position {
    get { return m_Position;}
    set { m_Position = value; }
  }

  //------------------------
  public Vector2 Size {
    get { return m_Size;}
    set { m_Size = value; }
  }

  //------------------------
  public Vector2 Centre {
    // Derived from position and size. Setting it moves the item and keeps its size: size (100,50)
    // with centre (200,200) gives position (150,175).
    get { return m_Position + m_Size * 0.5f; }
    set { m_Position = value - m_Size * 0.5f; }
  }

  //------------------------
  public Color Colour {
    get { return new Color(m_Colour); }
    set { Color c = value;
          // Byte channels map to floats from 0 to 1, so a channel of 128 is stored as about 0.502.
          m_Colour = new Vector4((float)c.R / 255.0f, (float)c.G / 255.0f, (float)c.B / 255.0f, (float)c.A / 255.0f); }

  }

  //------------------------
  public bool Enabled {
    get { return m_Enabled; }
    set { m_Enabled = value; }
  }

  //------------------------
  public bool Locked {
    get { return m_Locked; }
    set { m_Locked = value; }
  }

  //------------------------
  public float Zorder {
    get { return m_Zorder; }
    set { m_Zorder = value; }
  }

  //------------------------
  public virtual void Reset(HudPage Page)
  {
  }

  //------------------------
  public virtual void SetInputIndex(int i)
  {
  }

  //------------------------
  public virtual void Update(float fDeltaTime)
  {
  }

  //------------------------
  public virtual void Draw(SpriteBatch batch, float Alpha)
  {
  }

  //------------------------
  public virtual void Shutdown() 
  {
  }

  //------------------------
  public virtual void Save(PropertyNode Parent)
  {
    // Load ignores this entry; it records which subclass wrote the node.
    Parent.AddStringChild("ClassName", this.GetType().FullName);
    Parent.AddIntChild("ID", ID);
    Parent.AddStringChild("Name", m_Name);
    Parent.AddStringChild("Group", m_Group);
    Parent.AddBoolChild("Enabled", m_Enabled);
    Parent.AddBoolChild("Locked", m_Locked);


    PropertyNode node = new PropertyNode();
    node.SetName("Position");
    node.SetVector2(m_Position);
    Parent.AddChild(node);

    node = new PropertyNode();
    node.SetName("Size");
    node.SetVector2(m_Size);
    Parent.AddChild(node);

    node = new PropertyNode();
    node.SetName("Colour");
    node.SetColor(Colour);
    Parent.AddChild(node);

    node = new PropertyNode();
    node.SetName("Zorder");
    node.SetFloat(m_Zorder);
    Parent.AddChild(node);
  }

  //------------------------
  public virtual void Load(PropertyNode Parent)
  {
    PropertyNode child = Parent.FindChildByName("ID");
    if (child != null) {
      m_ID = child.GetInt();
    }

    child = Parent.FindChildByName("Name");
    if (child != null) {
      m_Name = child.GetString();
    }

    child = Parent.FindChildByName("Group");
    if (child != null) {
      m_Group = child.GetString();
    }

    child = Parent.FindChildByName("Position");
    if (child != null) {
      m_Position = child.GetVector2();
    }

    child = Parent.FindChildByName("Size");
    if (child != null) {
      m_Size = child.GetVector2();
    }

    child = Parent.FindChildByName("Colour");
    if (child != null) {
      // Goes through the Colour setter, so the loaded colour is turned back into floats.
      Colour = child.GetColor();
    }

    child = Parent.FindChildByName("Zorder");
    if (child != null) {
      m_Zorder = child.GetFloat();
    }

    child = Parent.FindChildByName("Enabled");
    if (child != null) {
      m_Enabled = child.GetBool();
    }

    child = Parent.FindChildByName("Locked");
    if (child != null) {
      m_Locked = child.GetBool();
    }
  }
}

//------------------------------------------------------------
}
