/*
 * Event data of a domain event, carrying the exception when it reports a failure.
 */
using System;

namespace FAT.Application.Services
{
    public class DomainEventArgs : EventArgs
    {
        public DomainEventArgs()
        {
        }

        public DomainEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; set; }
    }
}
