using System.Collections.Generic;
using System.Linq;
using FAT.Application.Annotations;

namespace FAT.Application.Extensions
{
    /// <summary>
    /// ISelectableTreeItem comes from the application models; only IsSelected and Items are used
    /// here.
    /// </summary>
    public static class SelectableTreeItemExtensions
    {
        /// <summary>
        /// Gets the selected <paramref name="inItems"/> with items priority which means that if parent is selected but child is not then child will not be returned
        /// </summary>
        /// <typeparam name="T"> The type </typeparam>
        /// <param name="inItems"> The in Items. </param>
        /// <returns> The list of selected Items. </returns>
        public static Models.ModelBase.ISelectableTreeItem<T>[] GetSelectedItemsWithItemsPriority<T>([NotNull]this IEnumerable<Models.ModelBase.ISelectableTreeItem<T>> inItems)
            where T : class, Models.ModelBase.ISelectableTreeItem<T>
        {
            var result = new List<Models.ModelBase.ISelectableTreeItem<T>>();
            var prio = new Stack<Models.ModelBase.ISelectableTreeItem<T>>();

            // Does a depth-first walk of each root using an explicit stack. Only selected leaves
            // are returned; a selected parent adds nothing by itself, and its children count only
            // if each of them is selected too.
            foreach (var item in inItems)
            {
                var actualItem = item;
                do
                {
                    // Only selected element
                    if (actualItem.IsSelected == true && !(actualItem.Items ?? Enumerable.Empty<T>()).Any())
                    {
                        result.Add(actualItem);
                    }

                    // Push child to prio only if actual item has sub items
                    foreach (var subItem in actualItem.Items ?? Enumerable.Empty<T>())
                    {
                        prio.Push(subItem);
                    }

                    // Siblings come off the stack in reverse order, so results within one parent
                    // are listed last child first.
                    actualItem = prio.Any() ? prio.Pop() : null;
                } while (actualItem != null);
            }

            return result.ToArray();
        }
    }
}
