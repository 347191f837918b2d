/*
 * Declares the contract for objects that accept and give up Component instances, with each method
 * returning a Component.
 */
namespace Monocle
{
    public interface IComponentHolder
    {
        Component Add(Component c);
        Component Remove(Component c);
    }
}
