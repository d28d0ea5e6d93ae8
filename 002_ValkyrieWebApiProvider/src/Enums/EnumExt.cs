/*
 * Turns an enum value into the text of its Description attribute, falling back to the member name;
 * the provider uses it to build exception messages from failed return codes.
 */
using System;
using System.ComponentModel;

namespace Valkyrie.WebApiProvider.Enums
{
    public static class EnumExt
    {
        public static string GetEnumDescription(this Enum value)
        {
            // ToString gives a member name only for a single defined value. An undefined number
            // such as 99, or a combined flags value, finds no field and throws below.
            var fi = value.GetType().GetField(value.ToString());

            if (fi == null)
            {
                throw new InvalidOperationException("Not supported enum value " + value);
            }

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes( typeof(DescriptionAttribute), false);

            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }
}
