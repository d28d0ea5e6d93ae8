/*
 * Composition: the program composed as App.OnStartup composes it, and the lifestyle and
 * overriding rules of the composition helper.
 */
using System;
using FAT.Application;
using FAT.Application.Models;
using FAT.Application.Models.Directory;
using Xunit;

namespace Security.Tests
{
    public class CompositionTests
    {
        [Fact]
        public void ProgramComposesWithOneMainViewModelAndANewWizardPerResolve()
        {
            var composition = CompositionHelper.Instance;
            composition.RegisterModules(new[]
            {
                typeof(APTAT.Common.DependencyLocator),
                typeof(APTAT.DeploymentCore.DependencyLocator),
                typeof(APTAT.DAL.DependencyLocator.DependencyLocator),
                typeof(APTAT.Core.DependencyLocator.DependencyLocator),
                typeof(DependencyLocator)
            });
            composition.Verify();

            Assert.Same(composition.Resolve<MainViewModel>(), composition.Resolve<MainViewModel>());
            Assert.NotSame(composition.Resolve<StartScanLocalViewModel>(), composition.Resolve<StartScanLocalViewModel>());
            Assert.NotSame(composition.Resolve<StartScanWorkgroupViewModel>(), composition.Resolve<StartScanWorkgroupViewModel>());
            Assert.NotSame(composition.Resolve<StartScanByIpViewModel>(), composition.Resolve<StartScanByIpViewModel>());
            Assert.NotSame(composition.Resolve<StartScanDomainViewModel>(), composition.Resolve<StartScanDomainViewModel>());
        }

        public interface IPart
        {
        }

        public class Part : IPart
        {
        }

        public class OtherPart : IPart
        {
        }

        /// <summary>
        /// Not registered, so resolved as one shared instance, holding a per-resolve part.
        /// </summary>
        public class Holder
        {
            public Holder(IPart part)
            {
                Part = part;
            }

            public IPart Part { get; }
        }

        [Fact]
        public void RegistrationsKeepTheirLifestyleAndOverrideOnlyWhenAllowed()
        {
            var composition = new CompositionHelper();
            composition.Register<IPart, Part>();
            Assert.Throws<InvalidOperationException>(() => composition.RegisterSingleton<IPart, OtherPart>());
            composition.Verify();

            // A shared class may hold a per-resolve part (the scan service does).
            var holder = composition.Resolve<Holder>();
            Assert.Same(holder, composition.Resolve<Holder>());
            Assert.IsType<Part>(holder.Part);
            Assert.NotSame(holder.Part, composition.Resolve<IPart>());

            composition = new CompositionHelper();
            composition.Register<IPart, Part>();
            composition.AllowOverridingRegistrations(true);
            composition.RegisterSingleton<IPart, OtherPart>();
            composition.Verify();
            Assert.IsType<OtherPart>(composition.Resolve<IPart>());
            Assert.Same(composition.Resolve<IPart>(), composition.Resolve<IPart>());
        }
    }
}
