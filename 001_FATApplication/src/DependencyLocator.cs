/*
 * Maps service interfaces to implementations on one composition helper, so other code asks the
 * resolver for an interface and gets the class mapped here. Discovery, proxy settings, storage,
 * data, the cloud client, statistics and system information use RegisterSingleton. The
 * scan-operation, counter and timer types use Register. The last two mappings are made only after
 * overriding is switched on.
 */
using APTAT.Common;
using APTAT.Core;
using APTAT.Core.CMC;
using APTAT.Core.Reports;
using FAT.Application.Models;
using FAT.Application.Services;

namespace FAT.Application
{
    public class DependencyLocator : IDependencyLocatorModule
    {
        public void RegisterDependencies(ICompositionHelper resolver)
        {
            resolver.RegisterSingleton<ITargetsDiscoveryService, TargetsDiscoveryService>();
            resolver.RegisterSingleton<IProxySettingsViewModel, ProxySettingsViewModel>();
            resolver.RegisterSingleton<IAptService, AptService>();
            resolver.RegisterSingleton<IStorageService, StorageService>();
            resolver.RegisterSingleton<IFileBrowserService, FileBrowserService>();
            resolver.RegisterSingleton<IDataService, DataService>();
            resolver.Register<IScanOperationsManager, ScanOperationsManager>();
            resolver.Register<IScanOperationCollection, ScanOperationCollection>();
            resolver.Register<IScanCounterCollection, ScanCounterCollection>();
            resolver.Register<IScanCounterFactory, ScanCounterFactory>();
            resolver.Register<IScanCounterManager, ScanCounterManager>();
            resolver.Register<IScanTimer, ScanTimer>();

            resolver.RegisterSingleton<ICmcClient, CmcClient>();
            resolver.RegisterSingleton<IStatisticsService, StatisticsService>();

            resolver.RegisterSingleton<ICmcWebApiProvider, CmcWebApiProvider>();
            resolver.RegisterSingleton<ISystemInfoProvider, SystemInfoProvider>();
            resolver.RegisterSingleton<ICultureInfoProvider, CultureInfoProvider>();
            
            // The two mappings below are placed after this call so they are made with overriding
            // allowed; moving them above it would register them without that setting.
            resolver.AllowOverridingRegistrations( true );
            resolver.RegisterSingleton<IDistinctFileHelper, FatFileFilter>();
            resolver.RegisterSingleton<IReportBuilderFactory, ReportBuilderFactoryFat>();
        }
    }
}
