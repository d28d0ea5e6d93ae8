/*
 * Composition: the program composed as App.OnStartup composes it.
 */
using FAT.Application;
using FAT.Application.Models;
using FAT.Application.Models.Directory;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Checks that the composed program hands out a single MainViewModel but builds each start-scan
    /// wizard view model anew on every resolve.
    /// </summary>
    public class CompositionTests
    {
        [Fact]
        public void ProgramComposesWithOneMainViewModelAndANewWizardPerResolve()
        {
            // Uses the Instance property rather than a new CompositionHelper, as MainTests does,
            // so the modules are registered on that object.
            var composition = CompositionHelper.Instance;
            composition.RegisterModules(new[]
            {
                typeof(APTAT.Common.DependencyLocator),
                typeof(APTAT.DeploymentCore.DependencyLocator),
                typeof(APTAT.DAL.DependencyLocator.DependencyLocator),
                typeof(APTAT.Core.DependencyLocator.DependencyLocator),
                typeof(DependencyLocator)
            });
            // Verify comes after every RegisterModules call and before the first Resolve.
            composition.Verify();

            // Getting the same object twice means MainViewModel is shared; each wizard view model
            // below must instead be a new object on every Resolve.
            Assert.Same(composition.Resolve<MainViewModel>(), composition.Resolve<MainViewModel>());
            Assert.NotSame(composition.Resolve<StartScanLocalViewModel>(), composition.Resolve<StartScanLocalViewModel>());
            Assert.NotSame(composition.Resolve<StartScanWorkgroupViewModel>(), composition.Resolve<StartScanWorkgroupViewModel>());
            Assert.NotSame(composition.Resolve<StartScanByIpViewModel>(), composition.Resolve<StartScanByIpViewModel>());
            Assert.NotSame(composition.Resolve<StartScanDomainViewModel>(), composition.Resolve<StartScanDomainViewModel>());
        }
    }
}
