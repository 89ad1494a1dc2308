/*
 * A textured HUD item that draws part of its texture into its rectangle; that part is kept as
 * normalised corners from 0 to 1. CalcRect turns the corners into a texel source rectangle
 * whenever the UVs or the texture change. Reset fetches the texture by name and rebuilds the
 * rectangle, so after Load or Clone it must run before drawing. An optional effect makes the draw
 * restart the sprite batch around this one sprite.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


//------------------------------------------------------------
namespace LorvoTec.Hud
{
//------------------------------------------------------------

public class HudPanel : HudItem
{
  private string m_TextureName;
  private Vector2 m_UVTL;
  private Vector2 m_UVBR;
  private Texture2D m_Texture;
  private Vector2 m_TextureSize;
  protected Rectangle m_SrcRect;

  private Effect m_Shader;
  public void SetShader(Effect sh) { m_Shader = sh;}

  //----------------------------
  public string Texture {
    get { return m_TextureName; }
    set { m_TextureName = value; }
  }

  //----------------------------
  public Vector2 UVTopLeft {
    // Works in pixels, unlike SetUVs: the getter scales the normalised corner by the texture size
    // and the setter divides by it. Until a texture is known the size is 1 by 1, so the two forms
    // match.
    get { return m_TextureSize * m_UVTL; }
    set { m_UVTL = value / m_TextureSize; CalcRect(); }
  }

  //----------------------------
  public Vector2 UVBottomRight {
    get { return m_TextureSize * m_UVBR; }
    set { m_UVBR = value / m_TextureSize; CalcRect(); }
  }

  //----------------------------
  public void SetUVs(Vector2 TopLeft, Vector2 BottomRight)
  {
    m_UVTL = TopLeft;
    m_UVBR = BottomRight;
    CalcRect();
  }

  //----------------------------
  public HudPanel()
  {
    m_TextureName = "";
    m_TextureSize = new Vector2(1,1);
    m_UVTL = new Vector2(0,0);
    m_UVBR = new Vector2(1, 1);
  }

  //----------------------------
  public override void CopyDataFrom(HudItem Source)
  {
    base.CopyDataFrom(Source);
    m_TextureName = ((HudPanel)Source).Texture;
    m_UVTL = ((HudPanel)Source).m_UVTL;
    m_UVBR = ((HudPanel)Source).m_UVBR;
  }

  //----------------------------
  private void CalcRect()
  {
    // Corners (0.25,0) and (0.75,1) on a 256 by 128 texture give a rectangle at (64,0) that is 128
    // by 128; fractional parts are truncated.
    Vector2 uvtl = m_UVTL * m_TextureSize;
    Vector2 uvbr = m_UVBR * m_TextureSize;

    uvbr -= uvtl;
    m_SrcRect = new Rectangle((int)uvtl.X, (int)uvtl.Y, (int)uvbr.X, (int)uvbr.Y);
  }

  //----------------------------
  public void SetTexture(string name)
  {
    // Records only the name; the texture itself is fetched in Reset.
    m_TextureName = name;
  }

  //----------------------------
  public void SetTexture(Texture2D tex)
  {
    m_Texture = tex;
    m_TextureSize = new Vector2(m_Texture.Width, m_Texture.Height);
    CalcRect();
  }

  //----------------------------
  public override void Reset(HudPage Page)
  {
    // A name that finds no texture leaves the previous texture and source rectangle unchanged.
    if (m_TextureName != null && m_TextureName != "") {
      m_Texture = TextureManager.GetInstance().Texture(m_TextureName);
      if(m_Texture != null) {
        m_TextureSize = new Vector2(m_Texture.Width, m_Texture.Height);
        CalcRect();
      }
    }
  }

//---------------------
  public override void Save(PropertyNode Parent)
  {
    base.Save(Parent);
    Parent.AddStringChild("TextureName", m_TextureName);

    PropertyNode node = new PropertyNode();
    node.SetName("UVTL");
    node.SetVector2(m_UVTL);
    Parent.AddChild(node);

    node = new PropertyNode();
    node.SetName("UVBR");
    node.SetVector2(m_UVBR);
    Parent.AddChild(node);

  }

  //---------------------
  public override void Load(PropertyNode Parent)
  {
    base.Load(Parent);

    PropertyNode child = Parent.FindChildByName("TextureName");
    if (child != null) {
      m_TextureName = child.GetString();
    }

    child = Parent.FindChildByName("UVTL");
    if (child != null) {
      m_UVTL = child.GetVector2();
    }

    child = Parent.FindChildByName("UVBR");
    if (child != null) {
      m_UVBR = child.GetVector2();
    }

  }

  //---------------------
  public override void Draw(SpriteBatch Batch, float Alpha)
  {
    PanelDraw(Batch, Alpha, Rect, m_SrcRect);
  }
    
  //---------------------
  protected void PanelDraw(SpriteBatch Batch, float Alpha, Rectangle DestRect, Rectangle SrcRect)
  {
    if (m_Texture != null) {
      // The panel's own alpha is multiplied by the one passed in, so both fade it.
      Vector4 col = m_Colour;
      col.W *= Alpha;

      if(m_Shader != null) {
        // Expects the batch to have begun already. It is ended and restarted with the effect for
        // this one sprite, then restarted with only deferred sorting and non-premultiplied
        // blending, so any other settings the caller began with are lost.
        Batch.End();
        Batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, m_Shader);
      }
      Batch.Draw(m_Texture, DestRect, SrcRect, new Color(col));
      if(m_Shader != null) {
        Batch.End();
        Batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
      }
    }
  }
}

//------------------------------------------------------------
}
