/*
 * Gathers the items of a HudPage that share a group name, so that enabling, fading, moving,
 * raising and input index can be applied to all of them at once. An optional named member must be
 * a HudText; it receives text through Text and backs GetFormat and TextItem.
 */
using System.Collections.Generic;


//------------------------------------------------------------
namespace LorvoTec.Hud
{
//------------------------------------------------------------
public class HudGroupUtil
{
  private List<HudItem> m_Items;
  private HudText m_TextItem;

  //--------------------
  public List<HudItem> Items {
    get { return m_Items;}
  }

  //--------------------
  public bool Enabled {
    // The group counts as enabled when it has items and its first item is enabled; the other items
    // are not checked.
    get { return m_Items.Count > 0 && m_Items[0].Enabled; }
    set { foreach (HudItem item in m_Items) item.Enabled = value; }
  }

  //--------------------
  public string Text {
    set { if (m_TextItem != null) { m_TextItem.Text = value; } }
  }

  //--------------------
  public float Alpha {
    set {
      foreach (HudItem item in m_Items) {
        Microsoft.Xna.Framework.Color c = item.Colour;
        // value is expected to run from 0 to 1; 0.5 gives an alpha of 127 after truncation.
        c.A = (byte)(value * 255.0f);
        item.Colour = c;
      }
    }
  }

  //--------------------
  public Microsoft.Xna.Framework.Vector2 Centre {
    get {
      Microsoft.Xna.Framework.Vector2 c = Microsoft.Xna.Framework.Vector2.Zero;
      foreach (HudItem item in m_Items) c += item.Centre;
      return c / m_Items.Count;
    }
    set {
      // Moving every item by the same offset keeps their layout and puts their average centre at
      // the new value.
      Microsoft.Xna.Framework.Vector2 move = value - Centre;
      foreach (HudItem item in m_Items) item.Position += move;
    }
  }

  //--------------------
  public void AddZOrder(float z) {
    foreach (HudItem item in m_Items) item.Zorder += z;
  }

  //--------------------
  public void SetInputIndex(int index) {
    foreach (HudItem item in m_Items) item.SetInputIndex(index);
  }
    
  //--------------------
  public StringFormat GetFormat() { return m_TextItem.GetFormat(); }
  public HudText TextItem() { return m_TextItem; }
    
  //-----------------------------
  public HudGroupUtil(HudPage Page, string Group, string TextItem)
  {
    m_Items = new List<HudItem>();

    List<HudItem> items = Page.FindItemsByGroup(Group);
    if(items.Count > 0) {
      m_Items.AddRange(items);
    }

    //search for text item for us
    if (TextItem.Length > 1) {
      HudItem item = GetItem(TextItem);
      if (item != null) { m_TextItem = (HudText)item; }
    }
  }

  //--------------------------
  public HudItem GetItem(string name)
  {
    foreach(HudItem item in m_Items)
    {
      if(item.Name == name) {
        return item;
      }
    }
    return null;
  }
}

}
