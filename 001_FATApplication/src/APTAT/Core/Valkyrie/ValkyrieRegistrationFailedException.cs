/*
 * The Valkyrie web service refused to register this machine.
 */
using System;

namespace APTAT.Core.Valkyrie
{
    public class ValkyrieRegistrationFailedException : Exception
    {
        public ValkyrieRegistrationFailedException(string message)
            : base(message)
        {
        }

        public ValkyrieRegistrationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
