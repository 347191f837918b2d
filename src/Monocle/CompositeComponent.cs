/*
 * A component that holds child components and runs them as its own: it updates the active ones
 * and renders the visible ones. Children belong to the same entity as their parent; those added
 * before the parent joins an entity are attached when it does.
 */
using System.Collections.Generic;

namespace Monocle
{
	public class CompositeComponent : Component, IComponentHolder
	{
		private List<Component> components = new List<Component>();
		// Index of the child being updated, so removals during Update keep the walk in step.
		private int walk = -1;

		public CompositeComponent(bool active, bool visible)
			: base(active, visible)
		{
		}

		public Component Add(Component component)
		{
			components.Add(component);
			if (Entity != null)
			{
				component.Entity = Entity;
				component.Added();
			}
			return component;
		}

		/// <summary>
		/// Takes the component out if this composite holds it; otherwise does nothing.
		/// </summary>
		public Component Remove(Component component)
		{
			int index = components.IndexOf(component);
			if (index >= 0)
			{
				components.RemoveAt(index);
				if (index <= walk)
					walk--;
				if (component.Entity != null)
				{
					component.Removed();
					component.Entity = null;
				}
			}
			return component;
		}

		public void Remove(params Component[] components)
		{
			foreach (Component component in components)
				Remove(component);
		}

		public List<T> GetList<T>() where T : Component
		{
			List<T> list = new List<T>();
			foreach (Component component in components)
				if (component is T)
					list.Add((T)component);
			return list;
		}

		public override void Added()
		{
			base.Added();
			foreach (Component component in components)
			{
				component.Entity = Entity;
				component.Added();
			}
		}

		public override void Removed()
		{
			foreach (Component component in components)
			{
				component.Removed();
				component.Entity = null;
			}
			base.Removed();
		}

		public override void EntityRemoved()
		{
			base.EntityRemoved();
			foreach (Component component in components)
				component.EntityRemoved();
		}

		public override void Update()
		{
			for (walk = 0; walk < components.Count; walk++)
				if (components[walk].Active)
					components[walk].Update();
			walk = -1;
		}

		public override void Render()
		{
			for (int i = 0; i < components.Count; i++)
				if (components[i].Visible)
					components[i].Render();
		}

		public override void HandleGraphicsReset()
		{
			foreach (Component component in components)
				component.HandleGraphicsReset();
		}

		public override void HandleGraphicsDispose()
		{
			foreach (Component component in components)
				component.HandleGraphicsDispose();
		}
	}
}
