using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec.Hud
{
    // A page of HUD items, loaded from a PropertyDoc (Data\HudPages\*).
    //
    // Doc layout: the root node holds one child per item, each child filled the way
    // HudItem.Save fills it (ClassName, ID, Name, Group, Enabled, Locked, Position,
    // Size, Colour, Zorder, then the subclass fields). The page writes the root as
    // "HudPage" and each item as "HudItem"; on load neither name is checked, any child
    // with a ClassName is an item.
    //
    //   <HudPage>
    //     <HudItem>
    //       <ClassName>LorvoTec.Hud.HudText</ClassName>
    //       <Name>Title</Name>
    //       ...
    //     </HudItem>
    //   </HudPage>
    public class HudPage
    {
        public static ContentManager m_Content;

        private List<HudItem> m_Items;

        public HudPage()
        {
            m_Items = new List<HudItem>();
        }

        // Items are created by class name: first through the game's TypeProvider (item
        // classes may live in the game assembly), then in the engine assembly.
        private static HudItem CreateItem(string ClassName)
        {
            HudItem Item = null;
            try
            {
                Item = GameStateStack.GetInstance().CreateObject(ClassName) as HudItem;
            }
            catch (Exception)
            {
            }

            if (Item == null)
            {
                Type ItemType = Type.GetType(ClassName);
                if (ItemType != null && typeof(HudItem).IsAssignableFrom(ItemType))
                {
                    Item = (HudItem)Activator.CreateInstance(ItemType);
                }
            }
            return Item;
        }

        // Load every item, then sort and reset them: items look up their siblings in
        // Reset (HudMenu finds "DescriptionItem"), and most states never call ResetItems.
        public static HudPage LoadFromDoc(PropertyDoc doc)
        {
            HudPage Page = new HudPage();

            PropertyNode Root = (doc != null) ? doc.GetRoot() : null;
            if (Root != null)
            {
                foreach (PropertyNode ItemNode in Root.Children())
                {
                    PropertyNode ClassName = ItemNode.FindChildByName("ClassName");
                    if (ClassName == null)
                    {
                        continue;
                    }

                    HudItem Item = CreateItem(ClassName.GetString());
                    if (Item == null)
                    {
                        Debug.GetInstance().AddText("HudPage: unknown item class " + ClassName.GetString());
                        continue;
                    }

                    Item.Load(ItemNode);
                    Page.m_Items.Add(Item);
                }
            }

            Page.ResortItems();
            Page.ResetItems();
            return Page;
        }

        public void ResetItems()
        {
            foreach (HudItem Item in m_Items)
            {
                Item.Reset(this);
            }
        }

        // Back to front: lowest Zorder drawn first. Stable, so equal Zorders keep their order.
        public void ResortItems()
        {
            for (int i = 1; i < m_Items.Count; i++)
            {
                HudItem Item = m_Items[i];
                int j = i - 1;
                while (j >= 0 && m_Items[j].Zorder > Item.Zorder)
                {
                    m_Items[j + 1] = m_Items[j];
                    j--;
                }
                m_Items[j + 1] = Item;
            }
        }

        public HudItem FindItemByName(string Name)
        {
            foreach (HudItem Item in m_Items)
            {
                if (Item.Name == Name)
                {
                    return Item;
                }
            }
            return null;
        }

        public List<HudItem> FindItemsByGroup(string Group)
        {
            List<HudItem> Items = new List<HudItem>();
            foreach (HudItem Item in m_Items)
            {
                if (Item.Group == Group)
                {
                    Items.Add(Item);
                }
            }
            return Items;
        }

        public void SetInputIndex(int Index)
        {
            foreach (HudItem Item in m_Items)
            {
                Item.SetInputIndex(Index);
            }
        }

        public void Update(float fDeltaTime)
        {
            foreach (HudItem Item in m_Items)
            {
                if (Item.Enabled)
                {
                    Item.Update(fDeltaTime);
                }
            }
        }

        // Called between the caller's SpriteBatch Begin/End.
        public void Draw(SpriteBatch Batch, float Alpha)
        {
            foreach (HudItem Item in m_Items)
            {
                if (Item.Enabled)
                {
                    Item.Draw(Batch, Alpha);
                }
            }
        }

        public void Shutdown()
        {
            foreach (HudItem Item in m_Items)
            {
                Item.Shutdown();
            }
        }
    }
}
