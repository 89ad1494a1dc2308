/*
 * A panel that draws only a fraction of itself, set by ProgressValue between 0 and 1. It fills
 * from the left, or from the bottom when Vertical is set. The same fraction is cut from both the
 * screen rectangle and the texture source, so the visible part is cropped rather than squashed.
 * ProgressValue starts at 0.5 and is neither saved nor copied.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


//------------------------------------------------------------
namespace LorvoTec.Hud
{
//------------------------------------------------------------

public class HudPanelProgress : HudPanel
{
  private float m_ProgressValue;
  private bool m_Vertical;

  //----------------------------
  public float ProgressValue {
    get { return m_ProgressValue; }
    set { m_ProgressValue = MathHelper.Clamp(value, 0, 1); }
  }

  //----------------------------
  public bool Vertical {
    get { return m_Vertical; }
    set { m_Vertical = value; }
  }

  //----------------------------
  public HudPanelProgress()
  {
    m_ProgressValue = 0.5f;
    m_Vertical = false;
  }

  //----------------------------
  public override void CopyDataFrom(HudItem Source)
  {
    base.CopyDataFrom(Source);
    m_Vertical = ((HudPanelProgress)Source).Vertical;
  }

  //---------------------
  public override void Save(PropertyNode Parent)
  {
    base.Save(Parent);

    Parent.AddBoolChild("VerticalProgress", m_Vertical);
  }

  //---------------------
  public override void Load(PropertyNode Parent)
  {
    base.Load(Parent);

    PropertyNode child = Parent.FindChildByName("VerticalProgress");
    if (child != null) {
      m_Vertical = child.GetBool();
    }
  }

  //---------------------
  public override void Draw(SpriteBatch Batch, float Alpha)
  {
    Rectangle PanelRect = Rect;
    Rectangle TexRect = m_SrcRect;

    if (m_Vertical) {
      // Fills upward: with height 100 and progress 0.3, h is 30 and the top moves down by 70, so
      // the bottom edge stays fixed.
      int h = (int)(PanelRect.Height * m_ProgressValue);
      PanelRect.Y += (PanelRect.Height - h);
      PanelRect.Height = h;

      h = (int)(TexRect.Height * m_ProgressValue);
      TexRect.Y += (TexRect.Height - h);
      TexRect.Height = h;


    } else {
      PanelRect.Width = (int)(PanelRect.Width * m_ProgressValue);
      TexRect.Width = (int)(TexRect.Width * m_ProgressValue);
    }

    PanelDraw(Batch, Alpha, PanelRect, TexRect);
  }

}

//------------------------------------------------------------
}
