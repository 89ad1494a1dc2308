using System;

using Microsoft.Xna.Framework;

namespace LorvoTec
{
	// Cubic bezier curve
		public class Curve2
		{
			/// <summary>
			/// Control points: m_P[0] is the start, m_P[3] the end, and m_P[1] and m_P[2] shape the
			/// curve between them.
			/// </summary>
			public Vector2 [] m_P;
		
			// Need to cache these while calculating value
			float [] m_F;	
			float [] m_D;
			
			public Curve2()
			{
				m_P = new Vector2[4];
				m_F = new float[4];
				m_D = new float[4];			
			}
			
			// Calculate the co-efficents for the curve equations
			// This makes it fast to get position and tangent at a later date
			void CalculateF(float t)
			{
				 // Bernstein weights, which always sum to 1; e.g. t=0.5 gives 0.125, 0.375, 0.375,
				 // 0.125.
				 float m = (1-t);
				 
				 m_F[0] =      m*m*m;
				 m_F[1] = 3f * m*m*t;
				 m_F[2] = 3f * m*t*t;
				 m_F[3] =      t*t*t;
			}
			
			void CalculateD(float t)
			{
				// Derivatives of the CalculateF weights. They sum to 0, so moving every point
				// together leaves the velocity unchanged.
				float t2 = t*t;
				
				m_D[0] = 6*t   -  3*t2 - 3; 			
				m_D[1] = 9*t2  - 12*t  + 3;		
				m_D[2] = 6*t   -  9*t2;				
				m_D[3] = 3*t2;		
			}
		
			// Calculate position on curve from 0..1 (0 - Start, 1 - End)
			public Vector2 GetPoint(float T)
			{			
			   	CalculateF(T);

				Vector2 result = m_P[0] * m_F[0];
				for (int i=1; i<4; i++)			
					result += m_P[i] * m_F[i]; 
			
				return result;
			}

			// Calclate a trainject with from 0..1
			public Vector2 GetTangent(float T)
			{
				CalculateD(T);
							
				Vector2 result = m_P[0] * m_D[0];
				for (int i=1; i<4; i++)			
					result += m_P[i] * m_D[i]; 
				
				result.Normalize();
				return result;
			}
			
			// Calclate a Velocity with from 0..1
			public Vector2 GetVelocity(float T)
			{
				CalculateD(T);
							
				Vector2 result = m_P[0] * m_D[0];
				for (int i=1; i<4; i++)			
					result += m_P[i] * m_D[i]; 
					
				return result;
			}
			
			// Calculate Length of curve
			public float GetLength(float T1, float T2, int Subdivisions)
			{
				// Sums straight chords, so the result never exceeds the true length. Subdivisions
				// of 0 or less returns 0.
				float step = (T2-T1)/Subdivisions;
				float Tx = T1 + step;
				float Len = 0;
			
				Vector2 v1 = GetPoint(T1);
				
				for (int i=1; i<=Subdivisions; i++)
				{
					Vector2 v2 = GetPoint(Tx);
					
					Len += (v2-v1).Length();
					
					v1 = v2;
					Tx += step;
				}
	
				return Len;
			}
	
			/// <summary>
			/// Walks T in steps, adding chord lengths, and interpolates T inside the step where Len
			/// is passed. E.g. step 0.01, length 2 at T=0.30 and 3 at T=0.31, Len 2.5 gives 0.305.
			/// Lengths not reached before T gets to 1 return 1.
			/// </summary>
			public float FindTForLen(float Len, float step)
			{
				float L1 = 0;
				float Len1 = 0;
				Vector2 pos = GetPoint(0);
		
				// The pass at T=0 adds nothing, so Len 0 returns 0.
				for (float T=0; T<1; T+=step)	
				{		
					Vector2 lastPos = pos;
					pos = GetPoint(T);
			
					L1 += (pos-lastPos).Length();
				
					if (L1 > Len)
					{
						float Seg_Len = L1 - Len1;
						float Seg_Start = (Len - Len1)/Seg_Len;
						
						return (1f - Seg_Start)*(T-step) + Seg_Start*T;
					}
					
					Len1 = L1;
				}
				
				return 1;
			}
		}
}
