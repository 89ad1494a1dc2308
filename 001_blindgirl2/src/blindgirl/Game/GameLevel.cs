/*
 * Owns one level; Load reads it from a property node, then validates its links.
 */
namespace blindgirl.Game
{
    public class GameLevel
    {
        private waveroom.WaveLevel m_Level;

        public GameLevel()
        {
            m_Level = new waveroom.WaveLevel();
        }

        public void Load(LorvoTec.PropertyNode Parent)
        {
            m_Level.Load(Parent);
            m_Level.ValidateLinks();
        }
    }
}
