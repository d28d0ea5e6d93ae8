/*
 * Marks a method that MessageManager registers as a message handler.
 */
using System;

namespace FAT.Application.Messages
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class MessageReceiverAttribute : Attribute
    {
        public MessageReceiverAttribute()
        {
        }
    }
}
