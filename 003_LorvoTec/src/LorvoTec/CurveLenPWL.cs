/*
 * Builds a lookup table that turns distance along a Curve2 into the curve parameter, so stepping
 * by equal lengths moves at even speed. SetCurve fills one parameter per length step, or
 * SetCustomSetup and SetSegment fill the table by hand. Remap then interpolates linearly between
 * neighbouring entries.
 */
namespace LorvoTec
{
	// This class is to control movement speed is a spline
	// It maps Time(even movement) to Length(distance along spline) to Spline Value
	public class CurveLenPWL
	{
		float [] m_Segment;
		float m_MaxLength;
		float m_SegmentCount;
		float m_SegmentLength;
		int m_SegmentCountInt;
		
		public CurveLenPWL(int SegmentCount)
		{
			m_Segment = new float[SegmentCount+2];	
			m_SegmentCountInt = SegmentCount;	
			m_SegmentCount = SegmentCount;		
		}
		
		public void SetCurve(Curve2 curve)
		{
			m_MaxLength = curve.GetLength(0, 1, m_SegmentCountInt);
			m_SegmentLength = m_MaxLength / m_SegmentCount;
			
			float len = 0;
			for (int i = 0; i<=m_SegmentCount; i++)	
			{
				m_Segment[i] = curve.FindTForLen(len, 0.01f);	
				len += m_SegmentLength;
			}
			
			// The duplicate lets Remap read index Seg_N+1 when Len equals the full length.
			m_Segment[m_SegmentCountInt+1] = m_Segment[m_SegmentCountInt];
		}
		
		public void SetCustomSetup(float MaxLen)
		{
			m_MaxLength = MaxLen;
			m_SegmentLength = m_MaxLength / m_SegmentCount;
		}
		
		public void SetSegment(int i, float Val)
		{
			m_Segment[i] = Val;
		}
		
		public float Remap(float Len)
		{
			Len = ((Len > m_MaxLength) ? m_MaxLength : Len);
			
			// With 4 segments over length 100, Len 60 gives segment 2 at 0.4, which blends entries
			// 2 and 3.
			float Seg = Len / m_SegmentLength;
			int Seg_N = (int) Seg;
			float Seg_Len = m_SegmentLength * Seg_N;
			float Seg_T = (Len - Seg_Len) / m_SegmentLength;
		
			float val1 = m_Segment[Seg_N];
			float val2 = m_Segment[Seg_N+1];
			
			return ((1f-Seg_T)*val1 + Seg_T*val2);			
		}		
	}
}
