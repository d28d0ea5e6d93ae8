/*
 * Caller state of an asynchronous discovery call: who asked, and what runs when it succeeds.
 */
using System;

namespace FAT.Application.Services
{
    public class OperationContext
    {
        public object UserState { get; set; }

        public Action Success { get; set; }
    }
}
