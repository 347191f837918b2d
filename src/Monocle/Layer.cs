/*
 * One numbered layer of a Scene: the entities whose LayerIndex names it, kept in drawing order
 * (higher Depth first, entities of equal depth in the order they were added). Update updates the
 * active entities; Render draws the visible ones in one sprite batch with the layer's BlendState,
 * SamplerState and Effect, through the scene camera scaled by the layer's camera multiplier: 1
 * follows the camera fully, 0 keeps the layer fixed on screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
	public class Layer
	{
		public Scene Scene { get; internal set; }
		public List<Entity> Entities { get; private set; }
		public bool Active = true;
		public bool Visible = true;
		public BlendState BlendState = BlendState.AlphaBlend;
		public SamplerState SamplerState = SamplerState.PointClamp;
		public Effect Effect;

		internal bool Unsorted;
		private float cameraMultiplier;

		public Layer()
			: this(1f)
		{
		}

		public Layer(float cameraMultiplier)
		{
			this.cameraMultiplier = cameraMultiplier;
			Entities = new List<Entity>();
		}

		internal void AddEntity(Entity entity)
		{
			// Goes after every entity drawn before it, i.e. after all of equal or higher depth.
			int index = 0;
			while (index < Entities.Count && Entities[index].Depth >= entity.Depth)
				index++;
			Entities.Insert(index, entity);
			entity.layer = this;
		}

		internal void RemoveEntity(Entity entity)
		{
			Entities.Remove(entity);
			entity.layer = null;
		}

		/// <summary>
		/// Re-sorts after depth changes; an insertion sort keeps entities of equal depth in order.
		/// </summary>
		internal void SortEntities()
		{
			if (!Unsorted)
				return;
			Unsorted = false;
			for (int i = 1; i < Entities.Count; i++)
			{
				Entity entity = Entities[i];
				int j = i - 1;
				while (j >= 0 && Entities[j].Depth < entity.Depth)
				{
					Entities[j + 1] = Entities[j];
					j--;
				}
				Entities[j + 1] = entity;
			}
		}

		public virtual void Begin()
		{
			for (int i = 0; i < Entities.Count; i++)
				Entities[i].SceneBegin();
		}

		public virtual void End()
		{
			for (int i = 0; i < Entities.Count; i++)
				Entities[i].SceneEnd();
		}

		public virtual void Update()
		{
			for (int i = 0; i < Entities.Count; i++)
				if (Entities[i].Active)
					Entities[i].Update();
		}

		public virtual void PreRender()
		{
			for (int i = 0; i < Entities.Count; i++)
				if (Entities[i].Visible)
					Entities[i].PreRender();
		}

		public virtual void Render()
		{
			Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState, SamplerState, DepthStencilState.None, RasterizerState.CullNone, Effect, CameraMatrix);
			EntityRenderWalk();
			BatchedRender();
			Draw.SpriteBatch.End();
		}

		private Matrix CameraMatrix
		{
			get
			{
				Camera camera = Scene.Camera;
				float zoom = MathHelper.Lerp(1f, camera.Zoom, cameraMultiplier);
				return Matrix.CreateTranslation(-camera.X * cameraMultiplier, -camera.Y * cameraMultiplier, 0f)
					* Matrix.CreateScale(zoom, zoom, 1f)
					* Matrix.CreateTranslation(camera.Origin.X * cameraMultiplier, camera.Origin.Y * cameraMultiplier, 0f);
			}
		}

		/// <summary>
		/// Renders the visible entities in drawing order, inside a batch the caller has begun.
		/// </summary>
		public void EntityRenderWalk()
		{
			SortEntities();
			for (int i = 0; i < Entities.Count; i++)
				if (Entities[i].Visible)
					Entities[i].Render();
		}

		/// <summary>
		/// Called by Render after the entities, inside the same batch, for extra drawing.
		/// </summary>
		public virtual void BatchedRender()
		{
		}

		public virtual void HandleGraphicsReset()
		{
			for (int i = 0; i < Entities.Count; i++)
				Entities[i].HandleGraphicsReset();
		}

		public virtual void HandleGraphicsDispose()
		{
			for (int i = 0; i < Entities.Count; i++)
				Entities[i].HandleGraphicsDispose();
		}

		#region Queries

		public List<T> GetList<T>() where T : Entity
		{
			List<T> list = new List<T>();
			foreach (Entity entity in Entities)
				if (entity is T)
					list.Add((T)entity);
			return list;
		}

		public T GetFirst<T>() where T : Entity
		{
			foreach (Entity entity in Entities)
				if (entity is T)
					return (T)entity;
			return null;
		}

		public T FindFirst<T>(Func<T, bool> predicate) where T : Entity
		{
			foreach (Entity entity in Entities)
				if (entity is T && predicate((T)entity))
					return (T)entity;
			return null;
		}

		/// <summary>
		/// Removes every entity of type T on this layer from the scene.
		/// </summary>
		public void Remove<T>() where T : Entity
		{
			foreach (Entity entity in Entities)
				if (entity is T)
					Scene.Remove(entity);
		}

		#endregion
	}
}
