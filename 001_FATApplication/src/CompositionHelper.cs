/*
 * The process-wide composition container (SimpleInjector). Modules register interface mappings;
 * a concrete class nobody registers is made on demand: one shared instance, or a new one per
 * Resolve when the class carries [CreationPolicy(CreationPolicy.NonShared)].
 */
using System;
using System.Reflection;
using APTAT.Common;
using APTAT.Common.CompositionHelper;
using SimpleInjector;
using SimpleInjector.Diagnostics;

namespace FAT.Application
{
    public class CompositionHelper : ICompositionHelper
    {
        private const string TransientJustification = "Per-resolve instances are owned and disposed by whoever resolves them.";

        private readonly Container _container = new Container();

        public static CompositionHelper Instance { get; } = new CompositionHelper();

        internal CompositionHelper()
        {
            // Singletons may hold per-resolve services: those are meant to live as long as the
            // singleton that took them.
            _container.Options.SuppressLifestyleMismatchVerification = true;
            _container.ResolveUnregisteredType += OnResolveUnregisteredType;
        }

        public void RegisterModules(Type[] modules)
        {
            foreach (var type in modules)
            {
                var module = (IDependencyLocatorModule)Activator.CreateInstance(type);
                module.RegisterDependencies(this);
            }
        }

        public void Register<TInterface, TImplementation>()
            where TInterface : class
            where TImplementation : class, TInterface
        {
            _container.AddRegistration(typeof(TInterface), CreateTransient(typeof(TImplementation)));
        }

        public void RegisterSingleton<TInterface, TImplementation>()
            where TInterface : class
            where TImplementation : class, TInterface
        {
            _container.RegisterSingleton<TInterface, TImplementation>();
        }

        public void RegisterSingleton<TInterface>(Func<TInterface> factory)
            where TInterface : class
        {
            _container.RegisterSingleton(factory);
        }

        public void AllowOverridingRegistrations(bool allow)
        {
            _container.Options.AllowOverridingRegistrations = allow;
        }

        /// <summary>
        /// Builds every registration once, so a missing or failing dependency shows at start-up.
        /// The diagnostic pass is left out: it would refuse the singletons that hold
        /// per-resolve services, which the application module registers on purpose.
        /// </summary>
        public void Verify()
        {
            _container.Verify(VerificationOption.VerifyOnly);
        }

        public T Resolve<T>() where T : class
        {
            return _container.GetInstance<T>();
        }

        private Registration CreateTransient(Type implementation)
        {
            var registration = Lifestyle.Transient.CreateRegistration(implementation, _container);
            registration.SuppressDiagnosticWarning(DiagnosticType.DisposableTransientComponent, TransientJustification);
            return registration;
        }

        private void OnResolveUnregisteredType(object sender, UnregisteredTypeEventArgs e)
        {
            var type = e.UnregisteredServiceType;
            if (e.Handled || !type.IsClass || type.IsAbstract || type.ContainsGenericParameters
                || type == typeof(string) || typeof(Delegate).IsAssignableFrom(type))
                return;

            var attribute = type.GetCustomAttribute<CreationPolicyAttribute>(false);
            e.Register(attribute != null && attribute.Policy == CreationPolicy.NonShared
                ? CreateTransient(type)
                : Lifestyle.Singleton.CreateRegistration(type, _container));
        }
    }
}
