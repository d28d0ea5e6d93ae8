/*
 * Registration surface handed to each dependency module: maps a service interface to its
 * implementation, one instance for the process or a new one per resolve.
 */
using System;

namespace APTAT.Common
{
    public interface ICompositionHelper
    {
        void Register<TInterface, TImplementation>()
            where TInterface : class
            where TImplementation : class, TInterface;

        void RegisterSingleton<TInterface, TImplementation>()
            where TInterface : class
            where TImplementation : class, TInterface;

        /// <summary>
        /// One instance made by the factory on first use.
        /// </summary>
        void RegisterSingleton<TInterface>(Func<TInterface> factory)
            where TInterface : class;

        /// <summary>
        /// While true, a later registration of the same interface replaces the earlier one.
        /// </summary>
        void AllowOverridingRegistrations(bool allow);
    }
}
