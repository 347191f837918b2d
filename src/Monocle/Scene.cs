/*
 * A screen of the game (menu, level, editor...): numbered layers of entities drawn in ascending
 * order, a camera, and a list per tag of the entities carrying it. Add and Remove only queue
 * their entities; UpdateEntityLists applies the queues (removals first), calling Removed and
 * Added. It runs when the scene begins and before and after every Update, which also advances
 * FrameCounter by Engine.TimeMult.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class Scene
	{
		public Camera Camera { get; private set; }
		public SortedDictionary<int, Layer> Layers { get; private set; }
		public float FrameCounter { get; private set; }
		public bool HasBegun { get; private set; }

		private List<Entity>[] tagLists;
		private List<Entity> toAdd = new List<Entity>();
		private List<Entity> toRemove = new List<Entity>();

		public Scene()
		{
			Camera = new Camera();
			Layers = new SortedDictionary<int, Layer>();
			tagLists = new List<Entity>[Enum.GetValues(typeof(GameTags)).Length];
			for (int i = 0; i < tagLists.Length; i++)
				tagLists[i] = new List<Entity>();
		}

		/// <summary>
		/// The entities in the scene carrying the tag.
		/// </summary>
		public List<Entity> this[GameTags tag]
		{
			get { return tagLists[(int)tag]; }
		}

		public void SetLayer(int index, Layer layer)
		{
			Layers[index] = layer;
			layer.Scene = this;
		}

		#region Lifecycle

		public virtual void Begin()
		{
			HasBegun = true;
			UpdateEntityLists();
			foreach (Layer layer in Layers.Values)
				layer.Begin();
		}

		public virtual void End()
		{
			foreach (Layer layer in Layers.Values)
				layer.End();
		}

		public virtual void Update()
		{
			FrameCounter += Engine.TimeMult;
			UpdateEntityLists();
			foreach (Layer layer in Layers.Values)
				if (layer.Active)
					layer.Update();
			UpdateEntityLists();
		}

		public virtual void PreRender()
		{
			foreach (Layer layer in Layers.Values)
				if (layer.Visible)
					layer.PreRender();
		}

		public virtual void Render()
		{
			foreach (Layer layer in Layers.Values)
				if (layer.Visible)
					layer.Render();
		}

		public virtual void HandleGraphicsReset()
		{
			foreach (Layer layer in Layers.Values)
				layer.HandleGraphicsReset();
		}

		public virtual void HandleGraphicsDispose()
		{
			foreach (Layer layer in Layers.Values)
				layer.HandleGraphicsDispose();
		}

		/// <summary>
		/// True on the updates where FrameCounter passes a multiple of interval, e.g. every sixth
		/// frame for 6 at full speed, every twelfth at half speed.
		/// </summary>
		public bool OnInterval(float interval)
		{
			return (int)((FrameCounter - Engine.TimeMult) / interval) < (int)(FrameCounter / interval);
		}

		#endregion

		#region Entities

		public void Add(Entity entity)
		{
			if (!toAdd.Contains(entity))
				toAdd.Add(entity);
			entity.Scene = this;
		}

		public T Add<T>(T entity) where T : Entity
		{
			Add((Entity)entity);
			return entity;
		}

		public void Add(params Entity[] entities)
		{
			foreach (Entity entity in entities)
				Add(entity);
		}

		public void Add(IEnumerable<Entity> entities)
		{
			foreach (Entity entity in entities)
				Add(entity);
		}

		public void Add<T>(params T[] entities) where T : Entity
		{
			foreach (T entity in entities)
				Add((Entity)entity);
		}

		public void Remove(Entity entity)
		{
			// Leaving before it ever arrived: it is simply dropped from the queue.
			if (entity.layer == null && toAdd.Remove(entity))
			{
				entity.Scene = null;
				return;
			}
			if (entity.layer != null && entity.Scene == this && !toRemove.Contains(entity))
			{
				toRemove.Add(entity);
				entity.MarkedForRemoval = true;
			}
		}

		public void Remove(IEnumerable<Entity> entities)
		{
			foreach (Entity entity in entities)
				Remove(entity);
		}

		public void Remove<T>(params T[] entities) where T : Entity
		{
			foreach (T entity in entities)
				Remove((Entity)entity);
		}

		/// <summary>
		/// Applies the queued removals, then the queued additions. Entities added by Added or
		/// Removed calls are applied in the same pass.
		/// </summary>
		public void UpdateEntityLists()
		{
			while (toRemove.Count > 0 || toAdd.Count > 0)
			{
				if (toRemove.Count > 0)
				{
					Entity entity = toRemove[0];
					toRemove.RemoveAt(0);
					foreach (GameTags tag in entity.tags)
						tagLists[(int)tag].Remove(entity);
					entity.layer.RemoveEntity(entity);
					entity.MarkedForRemoval = false;
					entity.Removed();
					entity.ComponentsEntityRemoved();
					// A re-add queued in the meantime keeps the entity in this scene.
					if (!toAdd.Contains(entity))
						entity.Scene = null;
				}
				else
				{
					Entity entity = toAdd[0];
					toAdd.RemoveAt(0);
					if (entity.layer != null)
						continue;
					entity.Scene = this;
					Layers[entity.LayerIndex].AddEntity(entity);
					foreach (GameTags tag in entity.tags)
						tagLists[(int)tag].Add(entity);
					entity.Added();
				}
			}

			foreach (Layer layer in Layers.Values)
				layer.SortEntities();
		}

		// Tag changes of entities already in the scene replace the list, so a loop over the old
		// list (for example a CollideDo whose action untags) is not disturbed.
		internal void AddToTagList(Entity entity, GameTags tag)
		{
			List<Entity> list = new List<Entity>(tagLists[(int)tag]);
			list.Add(entity);
			tagLists[(int)tag] = list;
		}

		internal void RemoveFromTagList(Entity entity, GameTags tag)
		{
			List<Entity> list = new List<Entity>(tagLists[(int)tag]);
			list.Remove(entity);
			tagLists[(int)tag] = list;
		}

		#endregion

		#region Collision

		public Entity CollideFirst(Vector2 point, GameTags tag)
		{
			foreach (Entity entity in tagLists[(int)tag])
				if (entity.Collidable && entity.Collider != null && entity.Collider.Collide(point))
					return entity;
			return null;
		}

		public bool CollideCheck(Vector2 point, GameTags tag)
		{
			return CollideFirst(point, tag) != null;
		}

		public bool CollideCheck(Vector2 from, Vector2 to, GameTags tag)
		{
			foreach (Entity entity in tagLists[(int)tag])
				if (entity.Collidable && entity.Collider != null && entity.Collider.Collide(from, to))
					return true;
			return false;
		}

		public bool CollideCheck(Rectangle rect, GameTags tag)
		{
			foreach (Entity entity in tagLists[(int)tag])
				if (entity.Collidable && entity.Collider != null && entity.Collider.Collide(rect))
					return true;
			return false;
		}

		#endregion
	}
}
