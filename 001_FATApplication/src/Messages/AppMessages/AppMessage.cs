/*
 * A message MessageManager routes to [MessageReceiver] methods that take AppMessage<T>: what is
 * asked (Type) and the callback that receives the outcome (Action).
 */
using System;

namespace FAT.Application.Messages.AppMessages
{
    public enum MessageTypes
    {
        StartScan,
        StopScan
    }

    public class AppMessage<T>
    {
        public MessageTypes Type { get; set; }

        public Action<T> Action { get; set; }
    }
}
