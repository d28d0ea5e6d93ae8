using System;
using System.Collections.Generic;
using FAT.Application.Models;

namespace FAT.Application.Services
{
    /// <summary>
    /// Result of a discovery by network addresses: the computers that answered, or the Exception
    /// that ended it. UserState is the caller's OperationContext.
    /// </summary>
    public class GetByIpAddressEventArgs : EventArgs
    {
        public GetByIpAddressEventArgs(IEnumerable<DirectoryItem> items, Exception exception, object userState)
        {
            Items = items ?? new DirectoryItem[0];
            Exception = exception;
            UserState = userState;
        }

        public IEnumerable<DirectoryItem> Items { get; private set; }

        public Exception Exception { get; private set; }

        public object UserState { get; private set; }
    }
}
