/*
 * Holds a camera's world transform and projection settings, and derives view, projection and
 * combined matrices from them, plus a frustum in perspective mode. Calculate must run after the
 * camera matrix, the properties or the viewport change, because WorldToClip reads the cached
 * m_ViewProj. UpdateFlyCamera moves and turns the camera and then calls Calculate itself.
 * ClipToWorld works directly from the camera matrix and the properties.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec {
//////////////

    public class CameraProperties
    {
        public bool Perspective;
        public float Fov;
        public float Near;
        public float Far;
        public float OrthoWidth;
        public float OrthoHeight;
        /// <summary>
        /// The defaults give a 60 degree perspective view from 0.01 to 1000 units; the 10 by 10
        /// ortho box is used only when Perspective is false.
        /// </summary>
        public CameraProperties() 
        {
            Perspective = true;
            Fov = MathHelper.ToRadians(60.0f);
            Near = 0.01f;
            Far = 1000.0f;
            OrthoWidth = 10;
            OrthoHeight = 10;
        }
    }

//-----------------------------
//-----------------------------
    public class Camera 
    {
        public static Viewport FullViewPort;


        private Viewport m_ViewPort;

        /// <summary>
        /// The camera's placement in the world; the view matrix is its inverse.
        /// </summary>
        public Matrix       m_CameraMatrix;     
        public Frustum      m_CameraFrustum;


	      private CameraProperties m_CameraProperties;

	      public Matrix       m_ViewMatrix;
	      public Matrix       m_ProjectionMatrix;
	      public Matrix       m_ViewProj;
	      public Matrix       m_ViewProjInv;

        public CameraProperties CameraProps { get { return m_CameraProperties; } }
        //-----
        public Camera()
        {
            m_CameraProperties = new CameraProperties();
            m_CameraFrustum = new Frustum();
            m_CameraMatrix = Matrix.Identity;
        }

        //-----
        public Viewport Viewport
        {
            get { return m_ViewPort; }
            set { m_ViewPort = value; }
        }

        //-----
        public void SetCameraProperties(CameraProperties Props)
        {
            m_CameraProperties = Props;
        }

        //-----
        public void SetCameraMatrix(Matrix Mat)
        {
            m_CameraMatrix = Mat;
        }

        //-----
        public Vector2 WorldToClip(Vector3 pos)
        {
            // Dividing by W applies the perspective. Y is flipped because clip space points up
            // while screen pixels go down, then -1..1 maps to 0..1 and on to viewport pixels. For
            // an 800 by 600 viewport at the origin, clip point (0,0) lands at (400,300).
            Vector4 Pt = Vector4.Transform(pos, m_ViewProj);
            Pt = Pt / Pt.W;
            Pt.Y *= -1.0f;
            Vector2 screenpt = new Vector2(Pt.X + 1, Pt.Y + 1);
            screenpt *= 0.5f;
            screenpt.X *= m_ViewPort.Width;
            screenpt.Y *= m_ViewPort.Height;
            screenpt.X += m_ViewPort.X;
            screenpt.Y += m_ViewPort.Y;

            return screenpt;
        }

        //-----
        public Vector3 ClipToWorld(Vector2 viewpt)
        {
            viewpt.X -= m_ViewPort.X;
            viewpt.Y -= m_ViewPort.Y;
            viewpt.X /= (float)m_ViewPort.Width;
            viewpt.Y /= (float)m_ViewPort.Height;

            //we need the dist from the near plane
            float dist = m_CameraProperties.Near;
            float halfheight = (float)Math.Tan(m_CameraProperties.Fov * 0.5f);

            Vector3 pt = new Vector3(viewpt.X - 0.5f, viewpt.Y - 0.5f, -1);
            pt.X *= 2.0f * halfheight;
            pt.Y *= 2.0f * halfheight;
            pt.Y *= -1.0f;
            pt *= dist;

            //ok i was missing a aspect ratio
            float aspect = (float)m_ViewPort.Width / (float)m_ViewPort.Height;
            pt.X *= aspect;

            Vector3 world = Vector3.Transform(pt, m_CameraMatrix);
            return new Vector3(world.X, world.Y, world.Z);
        }

        //-----
	      public void UpdateFlyCamera(float fTime, Vector2 LookVector, Vector2 MoveVector)
	      {
            Vector3 pos = m_CameraMatrix.Translation;
            // Movement follows the camera's own right and forward axes, scaled by elapsed time.
            pos += m_CameraMatrix.Right * MoveVector.X * fTime;
            pos += m_CameraMatrix.Forward * MoveVector.Y * fTime;

            // The look input nudges the current forward direction, and renormalising keeps it unit
            // length before the matrix is rebuilt.
            Vector3 targ = m_CameraMatrix.Forward;
            targ += m_CameraMatrix.Right * LookVector.X * fTime;
            targ -= m_CameraMatrix.Up * LookVector.Y * fTime;
            targ.Normalize();

            m_CameraMatrix = MatrixHelp.LookAt(pos, targ, Vector3.Up);
            Calculate();
        }
        

        //-----
        public void Calculate()
        {
	          //make projection matrix
           
            m_ViewMatrix = Matrix.Invert(m_CameraMatrix);

            if (m_CameraProperties.Perspective) {
		          float aspect = (float)m_ViewPort.Width / (float)m_ViewPort.Height;
		          m_ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(m_CameraProperties.Fov, aspect, m_CameraProperties.Near, m_CameraProperties.Far);
		          // The frustum is refreshed only in this branch, so in orthographic mode it keeps
		          // its last perspective shape.
		          m_CameraFrustum.SetFrustum(m_CameraProperties.Fov, aspect, m_CameraProperties.Near, m_CameraProperties.Far, m_CameraMatrix);
            } else {
		          //orthographic
		          m_ProjectionMatrix = Matrix.CreateOrthographic(m_CameraProperties.OrthoWidth, m_CameraProperties.OrthoHeight, m_CameraProperties.Near, m_CameraProperties.Far);
            }

	          // XNA multiplies row vectors, so the view matrix comes first and the projection
	          // second.
	          m_ViewProj = m_ViewMatrix * m_ProjectionMatrix;
            m_ViewProjInv = Matrix.Invert(m_ViewProj);
        }
    }
}
