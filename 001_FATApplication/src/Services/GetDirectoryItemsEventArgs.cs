using System;
using System.Collections.Generic;
using FAT.Application.Models;

namespace FAT.Application.Services
{
    /// <summary>
    /// Result of a directory fetch: the items found under Parent (null for a top-level fetch), or
    /// the Exception that ended it. UserState is what the caller passed in.
    /// </summary>
    public class GetDirectoryItemsEventArgs : EventArgs
    {
        public GetDirectoryItemsEventArgs(IEnumerable<DirectoryItem> items, DirectoryItem parent, Exception exception, object userState)
        {
            Items = items ?? new DirectoryItem[0];
            Parent = parent;
            Exception = exception;
            UserState = userState;
        }

        public IEnumerable<DirectoryItem> Items { get; private set; }

        public DirectoryItem Parent { get; private set; }

        public Exception Exception { get; private set; }

        public object UserState { get; private set; }
    }
}
