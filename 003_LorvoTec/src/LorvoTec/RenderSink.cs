using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
	// Collects the RenderBatches of a frame, grouped by material so each material's
	// slots are bound together, and draws them. Batches come from a pool:
	// AllocateBatch() -> fill in -> AcceptBatch(); Reset() hands them all back.
	public class RenderSink
	{
		PoolAllocator<RenderBatch> m_BatchPool;

		// materials in the order they were first seen this frame, and their batches
		List<RenderMaterial> m_Materials;
		Dictionary<RenderMaterial, List<RenderBatch>> m_Batches;

		//----------------------------------------------------
		public RenderSink()
		{
			m_BatchPool = new PoolAllocator<RenderBatch>(64, 32);
			m_Materials = new List<RenderMaterial>(16);
			m_Batches = new Dictionary<RenderMaterial, List<RenderBatch>>(16);
		}

		//----------------------------------------------------
		public RenderBatch AllocateBatch()
		{
			return m_BatchPool.Allocate();
		}

		//----------------------------------------------------
		public void AcceptBatch(RenderBatch batch)
		{
			List<RenderBatch> list;
			// Lists stay in the dictionary across frames and Reset only clears them. An empty list
			// therefore means the material's first batch this frame.
			if (!m_Batches.TryGetValue(batch.Material, out list))
			{
				list = new List<RenderBatch>(16);
				m_Batches.Add(batch.Material, list);
			}

			// This adds each material to m_Materials once per frame, in first-seen order.
			if (list.Count == 0)
				m_Materials.Add(batch.Material);

			list.Add(batch);
		}

		//----------------------------------------------------
		// Draw everything collected, lit by one light. A light with bounds (point)
		// only draws the batches it reaches. Can be called once per light.
		public void Draw(GraphicsDeviceManager graphics, Matrix ViewProjection, Vector3 eye, Light light)
		{
			foreach (RenderMaterial mat in m_Materials)
			{
				foreach (RenderBatch batch in m_Batches[mat])
				{
					// For a bounded light, a batch is drawn only if its sphere intersects the
					// light's bounds.
					if (light.m_HasBounds && !light.m_Bounds.Intersects(batch.Bounds))
						continue;

					batch.Draw(graphics, ViewProjection, eye, light);
				}
			}
		}

		//----------------------------------------------------
		// End of frame: give every batch back to the pool.
		public void Reset()
		{
			foreach (RenderMaterial mat in m_Materials)
			{
				List<RenderBatch> list = m_Batches[mat];
				foreach (RenderBatch batch in list)
				{
					// Clearing Material keeps pooled batches from holding on to a material between
					// frames.
					batch.Material = null;
					m_BatchPool.Release(batch);
				}
				// The list is cleared, not removed, so its dictionary entry and capacity are
				// reused next frame.
				list.Clear();
			}

			m_Materials.Clear();
		}
	}
}
