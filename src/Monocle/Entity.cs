/*
 * A game object in a Scene: a position, a collider, tags, and a list of components it updates and
 * renders. Scene.Add places it on the layer numbered LayerIndex when the scene next updates its
 * entity lists; Added and Removed are called then. Within a layer, entities with a higher Depth
 * are drawn first, so lower depths appear in front. The Collide queries test the collider against
 * other collidable entities, usually every entity carrying a tag.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Monocle
{
	public class Entity : IComponentHolder
	{
		public Vector2 Position;
		public bool Active = true;
		public bool Visible = true;
		public bool Collidable = true;
		public int LayerIndex;

		public Scene Scene { get; internal set; }
		/// <summary>
		/// True from Scene.Remove until the scene takes the entity out of its lists.
		/// </summary>
		public bool MarkedForRemoval { get; internal set; }

		// The layer list holding this entity, set while it is in there.
		internal Layer layer;
		internal List<GameTags> tags = new List<GameTags>();

		private List<Component> components = new List<Component>();
		// Index of the component being updated, so removals during Update keep the walk in step.
		private int walk = -1;
		private int depth;
		private Collider collider;

		public Entity(Vector2 position, int layerIndex)
		{
			Position = position;
			LayerIndex = layerIndex;
		}

		public Entity(Vector2 position)
			: this(position, 0)
		{
		}

		public Entity(int layerIndex)
			: this(Vector2.Zero, layerIndex)
		{
		}

		public Entity()
			: this(Vector2.Zero, 0)
		{
		}

		public static implicit operator bool(Entity entity)
		{
			return entity != null;
		}

		#region Position and bounds

		public float X
		{
			get { return Position.X; }
			set { Position.X = value; }
		}

		public float Y
		{
			get { return Position.Y; }
			set { Position.Y = value; }
		}

		public int Depth
		{
			get { return depth; }
			set
			{
				if (depth != value)
				{
					depth = value;
					if (layer != null)
						layer.Unsorted = true;
				}
			}
		}

		public Collider Collider
		{
			get { return collider; }
			set
			{
				collider = value;
				if (value != null)
					value.Added(this);
			}
		}

		public float Width
		{
			get { return collider == null ? 0f : collider.Width; }
		}

		public float Height
		{
			get { return collider == null ? 0f : collider.Height; }
		}

		public float Left
		{
			get { return collider == null ? X : X + collider.Left; }
			set { X = collider == null ? value : value - collider.Left; }
		}

		public float Right
		{
			get { return Left + Width; }
			set { Left = value - Width; }
		}

		public float Top
		{
			get { return collider == null ? Y : Y + collider.Top; }
			set { Y = collider == null ? value : value - collider.Top; }
		}

		public float Bottom
		{
			get { return Top + Height; }
			set { Top = value - Height; }
		}

		public Vector2 TopLeft
		{
			get { return new Vector2(Left, Top); }
		}

		public Vector2 CenterLeft
		{
			get { return new Vector2(Left, Top + Height / 2f); }
		}

		public Vector2 CenterRight
		{
			get { return new Vector2(Right, Top + Height / 2f); }
		}

		/// <summary>
		/// Whether the bounds overlap the part of the world the scene's camera shows on the game
		/// screen.
		/// </summary>
		public bool IsOnscreen
		{
			get
			{
				Camera camera = Scene.Camera;
				Screen screen = Engine.Instance.Screen;
				float viewLeft = camera.X - camera.Origin.X / camera.Zoom;
				float viewTop = camera.Y - camera.Origin.Y / camera.Zoom;
				return Right > viewLeft && Bottom > viewTop
					&& Left < viewLeft + screen.Width / camera.Zoom && Top < viewTop + screen.Height / camera.Zoom;
			}
		}

		#endregion

		#region Scene hooks

		public virtual void Added()
		{
		}

		public virtual void Removed()
		{
		}

		public virtual void SceneBegin()
		{
		}

		public virtual void SceneEnd()
		{
		}

		public virtual void Update()
		{
			for (walk = 0; walk < components.Count; walk++)
				if (components[walk].Active)
					components[walk].Update();
			walk = -1;
		}

		public virtual void PreRender()
		{
		}

		public virtual void Render()
		{
			for (int i = 0; i < components.Count; i++)
				if (components[i].Visible)
					components[i].Render();
		}

		public virtual void DebugRender()
		{
			if (collider != null)
				collider.Render(Color.Red);
		}

		public virtual void HandleGraphicsReset()
		{
			foreach (Component component in components)
				component.HandleGraphicsReset();
		}

		public virtual void HandleGraphicsDispose()
		{
			foreach (Component component in components)
				component.HandleGraphicsDispose();
		}

		internal void ComponentsEntityRemoved()
		{
			for (int i = 0; i < components.Count; i++)
				components[i].EntityRemoved();
		}

		public void RemoveSelf()
		{
			if (Scene != null)
				Scene.Remove(this);
		}

		#endregion

		#region Tags

		public void Tag(params GameTags[] tags)
		{
			foreach (GameTags tag in tags)
				if (!this.tags.Contains(tag))
				{
					this.tags.Add(tag);
					if (layer != null)
						Scene.AddToTagList(this, tag);
				}
		}

		public void Untag(params GameTags[] tags)
		{
			foreach (GameTags tag in tags)
				if (this.tags.Remove(tag) && layer != null)
					Scene.RemoveFromTagList(this, tag);
		}

		#endregion

		#region Components

		public Component Add(Component component)
		{
			components.Add(component);
			component.Entity = this;
			component.Added();
			return component;
		}

		public void Add(params Component[] components)
		{
			foreach (Component component in components)
				Add(component);
		}

		/// <summary>
		/// Takes the component off this entity, or off the composite component of this entity that
		/// holds it.
		/// </summary>
		public Component Remove(Component component)
		{
			int index = components.IndexOf(component);
			if (index >= 0)
			{
				components.RemoveAt(index);
				if (index <= walk)
					walk--;
				component.Removed();
				component.Entity = null;
			}
			else
			{
				for (int i = 0; i < components.Count; i++)
					if (components[i] is CompositeComponent)
						((CompositeComponent)components[i]).Remove(component);
			}
			return component;
		}

		public void Remove(params Component[] components)
		{
			foreach (Component component in components)
				Remove(component);
		}

		/// <summary>
		/// Removes every component of type T.
		/// </summary>
		public void Remove<T>() where T : Component
		{
			for (int i = components.Count - 1; i >= 0; i--)
				if (i < components.Count && components[i] is T)
					Remove(components[i]);
		}

		public bool Contains(Component component)
		{
			return components.Contains(component);
		}

		#endregion

		#region Collision

		public bool CollideCheck(Vector2 point)
		{
			return collider != null && collider.Collide(point);
		}

		public bool CollideCheck(Rectangle rect)
		{
			return collider != null && collider.Collide(rect);
		}

		public bool CollideCheck(Entity other)
		{
			return other.Collidable && collider != null && other.Collider != null && collider.Collide(other.Collider);
		}

		public bool CollideCheck(Entity other, Vector2 at)
		{
			Vector2 was = Position;
			Position = at;
			bool result = CollideCheck(other);
			Position = was;
			return result;
		}

		public bool CollideCheck(Entity other, float x, float y)
		{
			return CollideCheck(other, new Vector2(x, y));
		}

		public bool CollideCheck(GameTags tag)
		{
			return CollideFirst(tag) != null;
		}

		public bool CollideCheck(GameTags tag, Vector2 at)
		{
			return CollideFirst(tag, at) != null;
		}

		public bool CollideCheck(GameTags tag, float x, float y)
		{
			return CollideFirst(tag, new Vector2(x, y)) != null;
		}

		public Entity CollideFirst(GameTags tag)
		{
			foreach (Entity entity in Scene[tag])
				if (entity != this && CollideCheck(entity))
					return entity;
			return null;
		}

		public Entity CollideFirst(GameTags tag, Vector2 at)
		{
			Vector2 was = Position;
			Position = at;
			Entity result = CollideFirst(tag);
			Position = was;
			return result;
		}

		/// <summary>
		/// Calls the action with every entity of the tag this one collides with.
		/// </summary>
		public void CollideDo(GameTags tag, Action<Entity> action)
		{
			foreach (Entity entity in Scene[tag])
				if (entity != this && CollideCheck(entity))
					action(entity);
		}

		#endregion
	}
}
