/*
 * The row rule of the search box: a row matches when its Name or Path contains the text, ignoring
 * case, or when one of its child rows (Items) matches, so a parent stays visible for its children.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;

namespace FAT.Application.Views
{
    public static class SearchFilter
    {
        /// <summary>
        /// Empty text matches every row.
        /// </summary>
        public static bool Matches(object row, string text)
        {
            if (string.IsNullOrEmpty(text))
                return true;
            if (row == null)
                return false;
            var properties = TypeDescriptor.GetProperties(row);
            foreach (var name in new[] { "Name", "Path" })
            {
                var value = properties[name]?.GetValue(row) as string;
                if (value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            var items = properties["Items"]?.GetValue(row) as IEnumerable;
            return items != null && items.Cast<object>().Any(i => Matches(i, text));
        }
    }
}
