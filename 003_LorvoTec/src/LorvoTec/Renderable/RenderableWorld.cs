/*
 * Keeps a list of renderables and passes each render or update call to every item in the order it
 * was added.
 */
using System.Collections.Generic;

namespace LorvoTec.Renderable
{
	public class RenderableWorld
	{
        private List<Renderable> m_RenderableList;

		public RenderableWorld()
		{
						m_RenderableList = new List<Renderable>();
		}

        public void AddRenderable(Renderable item)
        {
            m_RenderableList.Add(item);
        }

        public void RemoveRenderable(Renderable item)
        {
            // Removes only the first match, and does nothing if the item is absent.
            m_RenderableList.Remove(item);
        }

        public void Render(RenderableSink sink)
        {
						// Items must not be added or removed during this loop, since List
						// enumeration then throws.
						foreach (Renderable r in m_RenderableList)
						{
								r.Render(sink);
						}
        }

        public void Update(float fDeltaTime)
        {
						foreach (Renderable r in m_RenderableList)
						{
								r.Update(fDeltaTime);
						}
        }
	}
}
