/*
 * Assigns one bucket ID to each distinct texture and shader pair and creates the matching bucket
 * in every registered sink. A known pair gets its existing ID back and its count raised. A new
 * pair takes the next ID, starting at 1, and each sink gets its own 256-sprite bucket with that
 * texture, shader and blend. Sinks added later do not receive buckets for pairs already created.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec.Reuse
{
	class EntityDraw2DCustomTextureDBEntry
	{
		public string TextureName;
		public string ShaderName;
		public int BucketID;
		public int Count;
		public EntityDraw2DCustomTextureDBEntry()
		{
		}
	}

	public class EntityDraw2DCustomTextureDB
	{
		int m_NextBucketID;
		List<EntityDraw2DCustomTextureDBEntry> m_Entires;

		List<EntityDraw2DSceneDraw> m_TargetSinks;

		public EntityDraw2DCustomTextureDB()
		{
			m_NextBucketID = 1;
			m_Entires = new List<EntityDraw2DCustomTextureDBEntry>();
			m_TargetSinks = new List<EntityDraw2DSceneDraw>();
		}
		public void AddSink(EntityDraw2DSceneDraw sink)
		{
			m_TargetSinks.Add(sink);
		}

		public int FindID(string Texture, string Shader, BucketBlend blend)
		{
			foreach (EntityDraw2DCustomTextureDBEntry entry in m_Entires)
			{
				// Blend is not part of the match, so a repeat pair with a different blend gets the
				// first bucket and keeps its original blend.
				if (entry.TextureName == Texture && entry.ShaderName == Shader)
				{
					entry.Count++;
					return entry.BucketID;
				}
			}
			//doesnt exist yet
			Texture2D texture = TextureManager.GetInstance().Texture(Texture);
			Effect shader = ShaderManager.GetInstance().Shader(Shader);
			EntityDraw2DCustomTextureDBEntry newEntry = new EntityDraw2DCustomTextureDBEntry();
			newEntry.TextureName = Texture;
			newEntry.ShaderName = Shader;
			newEntry.BucketID = m_NextBucketID++;
			newEntry.Count = 1;

			foreach (EntityDraw2DSceneDraw sink in m_TargetSinks)
			{
				EntityDraw2DBucket Bucket = new EntityDraw2DBucket(256, newEntry.BucketID);
				Bucket.SetupShader(shader, texture);
				Bucket.Blend = blend;
				sink.AddBucket(Bucket);
			}		
			
			m_Entires.Add(newEntry);
			return newEntry.BucketID;
		}
	}
}
