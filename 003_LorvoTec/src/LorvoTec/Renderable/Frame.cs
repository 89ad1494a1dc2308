/*
 * Declares an empty internal class with a constructor that does nothing.
 */
namespace LorvoTec.Renderable
{
	class Frame
	{
		public Frame()
		{

		}
	}
}
