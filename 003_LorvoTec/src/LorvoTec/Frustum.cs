/*
 * Stores a camera's view volume as eight corners and six inward-facing planes, and tests bounding
 * spheres against it. SetFrustum rebuilds both arrays from the field of view, aspect ratio, near
 * and far distances and a matrix, and it must run before IntersectSphere reads the planes.
 */
using System;
using Microsoft.Xna.Framework;

namespace LorvoTec
{
    public class Frustum
    {
        public Frustum()
        {
            m_Planes = new Plane[6];
            m_Corners = new Vector3[8];
        }

        public void SetFrustum(float Fov, float Aspect, float Near, float Far, Matrix View)
        {
            // View space is right handed (+z) pointing out at the viewer, so
            // to make these planes work we need to invert the depths.
            Near = -Near;
            Far = -Far;

            float fTan = (float)Math.Tan(Fov * 0.5f); // Fov is *full* angle, so halve.
            // Half extents take the sign of the negated depth: with Fov π/2, Aspect 2 and Near 1,
            // fTan is 1, Near becomes -1, fNearHalfH is -1 and fNearHalfW is -2, so corner 0 is
            // (2, -1, -1) before View is applied.
            float fNearHalfH = fTan * Near;
            float fNearHalfW = fNearHalfH * Aspect;
            float fFarHalfH = fTan * Far;
            float fFarHalfW = fFarHalfH * Aspect;

            m_Corners[0] = new Vector3(-fNearHalfW, fNearHalfH, Near);
            m_Corners[1] = new Vector3(fNearHalfW, fNearHalfH, Near);
            m_Corners[2] = new Vector3(-fNearHalfW, -fNearHalfH, Near);
            m_Corners[3] = new Vector3(fNearHalfW, -fNearHalfH, Near);
            m_Corners[4] = new Vector3(-fFarHalfW, fFarHalfH, Far);
            m_Corners[5] = new Vector3(fFarHalfW, fFarHalfH, Far);
            m_Corners[6] = new Vector3(-fFarHalfW, -fFarHalfH, Far);
            m_Corners[7] = new Vector3(fFarHalfW, -fFarHalfH, Far);

            for (int i = 0; i < 8; ++i)
            {
                m_Corners[i] = Vector3.Transform(m_Corners[i], View);
            }

            // Corners 0 to 3 lie at the near depth and 4 to 7 at the far depth, so plane 0 caps
            // the near end and plane 5 caps the far end.
            m_Planes[0] = new Plane(m_Corners[0], m_Corners[1], m_Corners[2]);
            m_Planes[1] = new Plane(m_Corners[0], m_Corners[5], m_Corners[1]);
            m_Planes[2] = new Plane(m_Corners[2], m_Corners[3], m_Corners[6]);
            m_Planes[3] = new Plane(m_Corners[0], m_Corners[6], m_Corners[4]);
            m_Planes[4] = new Plane(m_Corners[1], m_Corners[5], m_Corners[7]);
            m_Planes[5] = new Plane(m_Corners[4], m_Corners[6], m_Corners[5]);
        }

        public bool IntersectSphere(BoundingSphere Sphere)
        {
            float NegRadius = -Sphere.Radius;
            for (int i = 0; i < 6; ++i)
            {
                // A center more than one radius behind any plane puts the whole sphere outside. A
                // sphere that no plane rejects returns true, even some that lie just past a
                // corner.
                float fDot = m_Planes[i].DotCoordinate(Sphere.Center);
                if (fDot < NegRadius)
                {
                    return false;
                }
            }
            return true;
        }

        Plane[] m_Planes; // Plane normals are inward towards the frustum.
        Vector3[] m_Corners; // The corners of the camera frustum.
    }
}
