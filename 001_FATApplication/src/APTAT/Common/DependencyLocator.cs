/*
 * APTAT.Common's module. Nothing of this layer is resolved through an interface, so it registers
 * nothing.
 */
namespace APTAT.Common
{
    public class DependencyLocator : IDependencyLocatorModule
    {
        public void RegisterDependencies(ICompositionHelper resolver)
        {
        }
    }
}
