/*
 * Wraps a WaveLevel, filling it from a property node and then checking its links.
 */
using LorvoTec;
using waveroom;

namespace blindgirl.Game
{
	public class GameLevel
	{
		WaveLevel m_Level;

		public GameLevel()
		{
			m_Level = new WaveLevel();
		}

		public void Load( PropertyNode Parent )
		{
			m_Level.Load(Parent);
			m_Level.ValidateLinks();
		}
	}

}
