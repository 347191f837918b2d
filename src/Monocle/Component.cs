/*
 * A piece of behaviour or drawing that lives on an Entity. The entity updates and renders its active
 * and visible components each frame; Added and Removed tell the component when it joins or leaves an
 * entity, EntityRemoved when its entity leaves the scene.
 */
namespace Monocle
{
	public class Component
	{
		public Entity Entity { get; internal set; }
		public bool Active;
		public bool Visible;

		public Component(bool active, bool visible)
		{
			Active = active;
			Visible = visible;
		}

		public Scene Scene
		{
			get { return Entity == null ? null : Entity.Scene; }
		}

		public bool MarkedForRemoval
		{
			get { return Entity != null && Entity.MarkedForRemoval; }
		}

		public static implicit operator bool(Component component)
		{
			return component != null;
		}

		public virtual void Added()
		{
		}

		public virtual void Removed()
		{
		}

		public virtual void EntityRemoved()
		{
		}

		public virtual void Update()
		{
		}

		public virtual void Render()
		{
		}

		public virtual void HandleGraphicsReset()
		{
		}

		public virtual void HandleGraphicsDispose()
		{
		}

		public void RemoveSelf()
		{
			if (Entity != null)
				Entity.Remove(this);
		}
	}
}
