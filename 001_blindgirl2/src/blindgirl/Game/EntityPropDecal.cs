/*
 * A decal prop with a fixed draw id, whose facing and size are rebuilt from its definition on each
 * Reset.
 */
using System;
using Microsoft.Xna.Framework;
using LorvoTec;
using waveroom;

namespace blindgirl.Game
{
    class EntityPropDecal : EntityProp
    {
        int m_DrawID;   // used in bucketing 

        public EntityPropDecal(PropAlphaMode mode,int DrawID,bool bloom) 
        {
            m_RenderInBloom = bloom;
            m_AlphaMode = mode;
            m_DrawID = DrawID;
        }

        public override void Reset()
        {
            base.Reset();

            WaveEntityDecalDef icon = (WaveEntityDecalDef)m_Def;

            float rot = icon.Rotation;
            // Converts degrees to radians, so 90 gives about 1.5708; using sin for X and cos for Y
            // makes 0 degrees point along +Y.
            rot = (rot * 3.14159f) / 180.0f;
            m_Direction = new Vector2(
                (float)Math.Sin(rot),
                (float)Math.Cos(rot));

            Vector2 size = m_World.Space.TileToWorldSize(
                new Vector2(icon.Size,icon.Size));

            // The draw size is half of the icon size converted from tiles to world units.
            AddPart(new EntityPropDrawPart(m_DrawID,size.X*0.5f));
        }
    }
}
