/*
 * Holds one light, either a hemispherical directional light or a point light, and pushes its
 * values into a RenderShader. A light starts with type None; CreateDirectional or CreatePoint sets
 * its type and values, and Apply then writes that type's shader parameters and returns the
 * matching technique.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace LorvoTec
{
    public class Light
    {
        LightType m_Type;

        /// <summary>
        /// Meaningful only while m_HasBounds is true, and only CreatePoint sets it to true.
        /// </summary>
        public BoundingSphere m_Bounds = new BoundingSphere();
        public bool m_HasBounds = false;

        Vector3 m_Position = new Vector3(0, 0, 0);
        Vector3 m_Direction = new Vector3(0, 1, 0);
        Vector3 m_Colour = new Vector3(0, 0, 0);
        Vector3 m_ColourT = new Vector3(0, 0, 0);
        Vector3 m_ColourB = new Vector3(0, 0, 0);
        float m_Radius = 1;

        public void SetPosition(Vector3 pos)
        {
            m_Position = pos;
        }

        public Light()
        {
                m_Type = LightType.None;
        }

        public void CreateDirectional(Vector3 Direction, Vector3 Colour, Vector3 HemiTop, Vector3 HemiBottom)
        {
            m_Type = LightType.DirectionalHemi;
            m_Direction = Direction;
            m_Colour = Colour;

            m_ColourB = HemiBottom;
            m_ColourT = HemiTop;
            
            m_HasBounds = false;
        }

        public void CreatePoint(Vector3 Position, float Radius, Vector3 Colour)
        {
            m_Type = LightType.Point;
            m_Position = Position;
            m_Colour = Colour;
            m_Radius = Radius;

            m_Bounds = new BoundingSphere(m_Position, m_Radius);
            m_HasBounds = true;
        }

        /// <summary>
        /// Writes only the parameters for the current type and leaves any values set for another
        /// type in the shader. For any other type it returns the technique named "None".
        /// </summary>
        public EffectTechnique Apply(RenderShader Shader)
        {
            switch (m_Type)
            {
                case LightType.DirectionalHemi:
                    Shader.HemiTopColour.SetValue(m_ColourT);
                    Shader.HemiBottomColour.SetValue(m_ColourB);
                    // The direction is passed to the shader negated.
                    Shader.LightDirection.SetValue(-m_Direction);
                    Shader.LightColour.SetValue(m_Colour);
                    return Shader.TechDirHemi;
                case LightType.Point:
                    // Position and radius share one vector, so position (1, 2, 3) with radius 5
                    // becomes (1, 2, 3, 5).
                    Vector4 PointValue = new Vector4(m_Position, m_Radius);
                    Shader.LightPositionRadius.SetValue(PointValue);
                    Shader.LightColour.SetValue(m_Colour);
                    return Shader.TechPoint;

            }
            return Shader.ShaderEffect.Techniques["None"];
        }
    }
}
