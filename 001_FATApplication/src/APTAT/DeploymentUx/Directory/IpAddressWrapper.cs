using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace APTAT.DeploymentUx.Directory
{
    /// <summary>
    /// One entry of the network-address list: an IPv4 address (10.0.0.1), a range
    /// (10.0.0.1-10.0.0.5), a subnet (10.0.0.0/24 or 10.0.0.0/255.255.255.0) or a computer name.
    /// Setting Text parses it and throws ValidationException when it fits none of these forms.
    /// FormattedText is the normalised form: a subnet becomes its network address with a prefix
    /// length, so 10.0.0.7/255.255.255.0 and 10.0.0.0/24 format the same.
    /// </summary>
    public class IpAddressWrapper
    {
        private static readonly Regex AddressPattern = new Regex(@"^\d{1,3}(\.\d{1,3}){3}$");

        private static readonly Regex NamePattern = new Regex(@"^[A-Za-z0-9_]([A-Za-z0-9_\-]{0,62})(\.[A-Za-z0-9_\-]{1,63})*$");

        private string _text;

        public string Text
        {
            get { return _text; }
            set
            {
                Parse((value ?? string.Empty).Trim());
                _text = value;
            }
        }

        public string FormattedText { get; private set; }

        /// <summary>
        /// Set for a computer name; null for the address forms.
        /// </summary>
        public string HostName { get; private set; }

        /// <summary>
        /// First and last address of the entry as numbers (equal for a single address).
        /// </summary>
        public uint First { get; private set; }

        public uint Last { get; private set; }

        public bool IsRange { get; private set; }

        /// <summary>
        /// How many addresses the entry stands for; a name counts as one.
        /// </summary>
        public long Count
        {
            get { return HostName != null ? 1 : (long)Last - First + 1; }
        }

        /// <summary>
        /// The addresses to probe. A subnet of more than two addresses leaves out its network and
        /// broadcast addresses; a name yields nothing (it is resolved by the caller).
        /// </summary>
        public IEnumerable<IPAddress> GetAddresses()
        {
            if (HostName != null) yield break;
            uint first = First, last = Last;
            if (!IsRange && last - first > 1)
            {
                first++;
                last--;
            }
            for (long i = first; i <= last; i++)
            {
                yield return ToAddress((uint)i);
            }
        }

        public override string ToString()
        {
            return FormattedText;
        }

        private void Parse(string text)
        {
            int dash = text.IndexOf('-');
            int slash = text.IndexOf('/');
            if (slash > 0 && dash < 0)
            {
                uint address = ParseAddress(text.Substring(0, slash).Trim(), text);
                int prefix = ParsePrefix(text.Substring(slash + 1).Trim(), text);
                uint mask = prefix == 0 ? 0 : uint.MaxValue << (32 - prefix);
                Set(null, address & mask, (address & mask) | ~mask, false, ToAddress(address & mask) + "/" + prefix);
            }
            else if (dash > 0 && slash < 0 && AddressPattern.IsMatch(text.Substring(0, dash).Trim()))
            {
                uint first = ParseAddress(text.Substring(0, dash).Trim(), text);
                uint last = ParseAddress(text.Substring(dash + 1).Trim(), text);
                Set(null, first, last, true, ToAddress(first) + "-" + ToAddress(last));
            }
            else if (AddressPattern.IsMatch(text))
            {
                uint address = ParseAddress(text, text);
                Set(null, address, address, false, ToAddress(address).ToString());
            }
            else if (NamePattern.IsMatch(text) && !text.All(c => char.IsDigit(c) || c == '.'))
            {
                Set(text, 0, 0, false, text);
            }
            else
            {
                throw Invalid(text);
            }
        }

        private void Set(string hostName, uint first, uint last, bool isRange, string formattedText)
        {
            HostName = hostName;
            First = first;
            Last = last;
            IsRange = isRange;
            FormattedText = formattedText;
        }

        private static uint ParseAddress(string part, string text)
        {
            if (!AddressPattern.IsMatch(part)) throw Invalid(text);
            uint result = 0;
            foreach (var octet in part.Split('.'))
            {
                int value = int.Parse(octet);
                if (value > 255) throw Invalid(text);
                result = (result << 8) | (uint)value;
            }
            return result;
        }

        /// <summary>
        /// Accepts a prefix length (0-32) or a dotted mask whose one-bits are contiguous.
        /// </summary>
        private static int ParsePrefix(string part, string text)
        {
            int prefix;
            if (Regex.IsMatch(part, @"^\d{1,2}$") && (prefix = int.Parse(part)) <= 32)
                return prefix;
            uint mask = ParseAddress(part, text);
            prefix = 0;
            while (prefix < 32 && (mask & (0x80000000u >> prefix)) != 0) prefix++;
            if (prefix < 32 && (mask << prefix) != 0) throw Invalid(text);
            return prefix;
        }

        private static IPAddress ToAddress(uint value)
        {
            return new IPAddress(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }

        private static ValidationException Invalid(string text)
        {
            return new ValidationException(string.Format("\"{0}\" is not an IP address, IP range, IP subnet or computer name", text));
        }
    }
}
