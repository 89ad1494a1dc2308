/*
 * Packs values of given bit widths into a byte array, lowest bits first, writing one buffer entry
 * each time more than MaxBits bits are pending. Flush writes whatever is left as a final entry,
 * and OutputByteCount reports how many entries have been written so far.
 */
namespace LorvoTec {
public class BitChopper
{
  private byte[] m_Buffer;
  private uint m_BufferSize;
  private uint m_BufferCursor;

  private int m_LeftValue;
  private int m_LeftBits;
  private int m_MaxBits;
  private int m_MaxBitsMask;

    //-----------------------------
    public BitChopper(byte[] buffer, uint size, int MaxBits)
    {
        m_Buffer = buffer;
        m_BufferSize = size;
        m_BufferCursor = 0;
        m_MaxBits = MaxBits;
        m_MaxBitsMask = (1 << MaxBits) - 1;
        m_LeftValue = 0;
        m_LeftBits = 0;
    }

    //-----------------------------
	public uint OutputByteCount()
	{
		return m_BufferCursor;
	}

	//-----------------------------
	public void Flush()
	{
		if (m_LeftBits > 0) {
			m_Buffer[m_BufferCursor++] = (byte)m_LeftValue;
			m_LeftValue = 0;
			m_LeftBits = 0;
		}
	}

	//-----------------------------
	public void AddByte(byte Value)
	{
		AddValue(Value, 8);
	}

	//-----------------------------
	public void AddValue(int value, int Bits)
	{
		value <<= m_LeftBits;
		m_LeftValue |= value;
		m_LeftBits += Bits;

		//pump out if we hit the limit
		while (m_LeftBits > m_MaxBits) {

			m_Buffer[m_BufferCursor++] = (byte)(m_LeftValue & m_MaxBitsMask);

			m_LeftValue >>= m_MaxBits;
			m_LeftBits -= m_MaxBits;
		}
	}
}


//------------------------------------------------------------
}
