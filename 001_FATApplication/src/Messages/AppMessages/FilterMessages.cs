/*
 * Asks the main view for the search box that is showing; the action receives it (e.g. to point
 * its Target at a tree list).
 */
using System;
using FAT.Application.Views;

namespace FAT.Application.Messages.AppMessages
{
    public static class FilterMessages
    {
        public static void Send(Action<SearchUserControl> action)
        {
            MessageManager.Instance.PublishMessage(new AppMessage<SearchUserControl> { Action = action });
        }
    }
}
