/*
 * APTAT.Core's module: the Valkyrie web service client, one for the process, pointed at the
 * address in the settings.
 */
using System;
using APTAT.Common;
using FAT.Application.Properties;
using Valkyrie.WebApiProvider;

namespace APTAT.Core.DependencyLocator
{
    public class DependencyLocator : IDependencyLocatorModule
    {
        public void RegisterDependencies(ICompositionHelper resolver)
        {
            resolver.RegisterSingleton<IValkyrieWebApiProvider>(() =>
            {
                var provider = new ValkyrieWebApiProvider();
                provider.SetBaseUri(new Uri(Settings.Default.valkyrieBaseAddress));
                return provider;
            });
        }
    }
}
