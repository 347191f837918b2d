/*
 * Lets a holder add or remove components, each call returning a Component.
 */
namespace Monocle
{
	public interface IComponentHolder
	{
		Component Add(Component c);
		Component Remove(Component c);
	}
}
