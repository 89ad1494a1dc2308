namespace LorvoTec
{
	/// <summary>
	/// The TimeAveragedData is designed to allow for averaging over
	/// variable time intervals for multiple values.
	/// </summary>
	public class TimeAveragedData
	{
		#region Members

		private float m_TimeMax;
		private float m_TimeAcc;
		private int m_HistoryCount;
		private float[] m_History;
		private float[] m_HistoryWeight;
		#endregion

		/// <summary>
		/// Slot 0 collects the open interval and has weight 0. Slots 1 to n-1 weigh (1-i/n)^2,
		/// normalised to sum 1. For n=4 they are 0.643, 0.286 and 0.071. History must be at least
		/// 1, and with 1 the average is always 0.
		/// </summary>
		public TimeAveragedData(float Interval, int History)
		{
			m_HistoryCount = History;

			m_History = new float[History];
			m_HistoryWeight = new float[History];

			m_TimeAcc = 0;
			m_TimeMax = Interval;

			float weightSum = 0;

			m_HistoryWeight[0] = 0;
			for (int i = 1; i < m_HistoryCount; i++)
			{
				float w = (float)i / (float)m_HistoryCount;
				w = 1 - w;

				w *= w;

				m_HistoryWeight[i] = w;

				weightSum += w;
			}

			for (int i = 1; i < m_HistoryCount; i++)
			{
				m_HistoryWeight[i] /= weightSum;
			}
		}

		public void AddValues(float Val)
		{
			m_History[0] += Val;
		}

		/// <summary>
		/// Updates the Time Averaged data. If it requires, it interpolates one of the values into a new period
		/// </summary>
		public void Update(float DeltaTime)
		{
			m_TimeAcc += DeltaTime;

			if (m_TimeAcc > m_TimeMax)
			{
				// Only one interval rolls over per call, so a delta longer than two intervals
				// leaves the excess for later calls.
				m_TimeAcc -= m_TimeMax;

				// Calculate interpolation value
				float Perc = m_TimeAcc / m_TimeMax;

				// We need to half our current value and add it to the next period
				// That way we don;t lose time in our buffer
				// Figure out how much time should remain in the current period
				//
				// 1 / (1+x) = y
				// for x of 0 -> 1, keep 1 to 0.5 of current value
				float Acc = m_History[0];
				// With a half-interval overshoot, Perc is 0.5, so 2/3 stays in the closed period
				// and 1/3 moves to the new one.
				float FromCurrent = Acc / (1.0f + Perc);
				float ForNext = Acc - FromCurrent;
				m_History[0] = FromCurrent;

				// Shuffle history buffer
				for (int i = m_HistoryCount - 1; i > 0; i--)
				{
					m_History[i] = m_History[i - 1];
				}

				// Store the rest of the last interval to the history
				m_History[0] = ForNext;
			}
		}

		/// <summary>
		/// Weighted mean of the closed per-interval totals. The open interval never counts.
		/// </summary>
		public float WeightedAverage()
		{
			float Final = 0;
			for (int i = 0; i < m_HistoryCount; i++)
			{
				Final += m_HistoryWeight[i] * m_History[i];
			}

			return Final;
		}
	}
}
