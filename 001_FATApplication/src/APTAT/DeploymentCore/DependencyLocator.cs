/*
 * APTAT.DeploymentCore's module. Target discovery is registered by the application's own
 * module, so this one registers nothing.
 */
using APTAT.Common;

namespace APTAT.DeploymentCore
{
    public class DependencyLocator : IDependencyLocatorModule
    {
        public void RegisterDependencies(ICompositionHelper resolver)
        {
        }
    }
}
