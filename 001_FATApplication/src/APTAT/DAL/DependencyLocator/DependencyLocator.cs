/*
 * APTAT.DAL's module. Data access is registered by the application's own module, so this one
 * registers nothing.
 */
using APTAT.Common;

namespace APTAT.DAL.DependencyLocator
{
    public class DependencyLocator : IDependencyLocatorModule
    {
        public void RegisterDependencies(ICompositionHelper resolver)
        {
        }
    }
}
