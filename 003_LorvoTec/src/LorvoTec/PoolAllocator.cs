/*
 * Recycles instances of T. A free list is filled up front, Allocate hands out items from its end
 * and builds Grow more whenever it runs dry, and Release returns an item to the list. m_Allocated
 * counts items handed out and not yet released, not items created.
 */
using System.Collections.Generic;

namespace LorvoTec
{
        public class PoolAllocator<T> where T : new()
        {
            int m_GrowFactor;
            int m_Allocated;
            List<T> m_FreeItems;

            public int FreeItemsCount
            {
                get { return m_FreeItems.Count; }
            }

            public int Allocated
            {
                get { return m_Allocated; }
            }

            public PoolAllocator(int Initial, int Grow)
            {
                m_FreeItems = new List<T>(Initial + Grow);
           
                AddItems(Initial);
                m_GrowFactor = Grow;
                m_Allocated = 0;
            }

            void AddItems(int Number)
            {
                for (int i=0; i<Number; i++)
                {
                    m_FreeItems.Add(new T());
                }
            }

            public T Allocate()
            {
                if (m_FreeItems.Count > 0)
                {
                    m_Allocated++;
                    // Taking from the end avoids shifting the remaining items.
                    int last = m_FreeItems.Count-1;
                    T item = m_FreeItems[last];
                    m_FreeItems.RemoveAt(last);

                    return item;
                }

                // With Initial 2 and Grow 4, the third Allocate creates four items and then
                // retries.
                AddItems(m_GrowFactor);
                return Allocate();
            }
            
            public void Release(T item)
            {
                m_Allocated--;
                m_FreeItems.Add(item);
            }
        }
}
