/*
 * Declares an assembly-level attribute that carries a version string, and an extension method that
 * reads it back from an assembly. The method returns the first matching attribute's Version, or
 * null when the assembly has no such attribute.
 */
using System;
using System.Linq;
using System.Reflection;

namespace FAT.Application.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class EULAVersionAttribute : Attribute
    {
        private string _version;

        /// <summary>
        /// The parameterless form stores string.Empty rather than null.
        /// </summary>
        public EULAVersionAttribute()
            : this(string.Empty)
        {
        }

        public EULAVersionAttribute(string version)
        {
            _version = version;
        }

        public string Version
        {
            get { return _version; }
        }
    }

    public static class AttributeExtensions
    {
        public static string GetEULAVersionAttribute(this Assembly assembly)
        {
            var attribute = assembly.GetCustomAttributes(typeof (EULAVersionAttribute), false)
                .OfType<EULAVersionAttribute>()
                .FirstOrDefault();
            // A null result means the attribute is absent, which callers can tell apart from an
            // attribute given an empty version.
            if (attribute != null)
                return attribute.Version;
            return null;
        }
    }
}
