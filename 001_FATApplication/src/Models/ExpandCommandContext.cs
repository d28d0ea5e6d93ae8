/*
 * Passes a tree node to expand and its matching tree item, plus a callback. RaiseCompleted invokes
 * that callback, if one is set, when the expand work finishes.
 */
using System;

namespace FAT.Application.Models
{
    public class ExpandCommandContext
    {
        public object DirectoryItem { get; set; }

        public Action<ExpandCommandContext> Completed { get; set; }

        public object TreeItem { get; set; }

        public void RaiseCompleted()
        {
            if (Completed != null)
            {
                Completed(this);
            }
        }
    }
}
