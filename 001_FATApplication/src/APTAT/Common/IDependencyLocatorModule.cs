/*
 * A module that registers its layer's services; CompositionHelper.RegisterModules creates each
 * module type and calls it.
 */
namespace APTAT.Common
{
    public interface IDependencyLocatorModule
    {
        void RegisterDependencies(ICompositionHelper resolver);
    }
}
