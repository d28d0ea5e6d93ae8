/*
 * Instance sharing of a class the composition helper resolves without a registration: Shared
 * (the default) gives one instance for the process, NonShared a new one per resolve.
 */
using System;

namespace APTAT.Common.CompositionHelper
{
    public enum CreationPolicy
    {
        Shared,
        NonShared
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class CreationPolicyAttribute : Attribute
    {
        public CreationPolicyAttribute(CreationPolicy policy)
        {
            Policy = policy;
        }

        public CreationPolicy Policy { get; }
    }
}
