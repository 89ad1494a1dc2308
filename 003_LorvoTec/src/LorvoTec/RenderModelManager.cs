/*
 * Keeps a list of name and model pairs so that models registered under a name can be looked up
 * later.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace LorvoTec
{
    public struct ModelEntry
    {
        public ModelEntry(string name, RenderModel model)
        {
            Name = name;
            Model = model;
        }

        public string Name;
        public RenderModel Model;
    }

    public class RenderModelManager
    {
        GraphicsDeviceManager graphics;
        ContentManager m_Content;
        ArrayList m_ModelList;

        public RenderModelManager(GraphicsDeviceManager Gfx)
        {
            graphics = Gfx;
            m_ModelList = new ArrayList();
        }

        public void Initialise(ContentManager Content)
        {
            m_Content = Content;
        }

        public void AddModel(string ModelName, RenderModel Model)
        {
            // The name is not checked against earlier entries, so duplicates are kept.
            m_ModelList.Add(new ModelEntry(ModelName, Model));
        }

        public RenderModel FindModel(string Name)
        {
            // Searches linearly in insertion order and returns the first model added under Name,
            // so later duplicates are never found. Returns null when no name matches.
            foreach(ModelEntry e in m_ModelList)
            {
                if (e.Name == Name)
                {
                    return e.Model;
                }
            }

            return null;
        }
    }
}
