namespace APTAT.DeploymentUx.Directory
{
    /// <summary>
    /// Checks a parsed entry in two stages: Validate1 its shape (something was entered, a range
    /// does not run backwards), Validate2 its size (at most MaxAddresses addresses are probed).
    /// Each returns false with the message to show.
    /// </summary>
    public class IpAddressValidator
    {
        public const long MaxAddresses = 65536;

        public bool Validate1(IpAddressWrapper address, out string validationMessage)
        {
            validationMessage = null;
            if (address == null || string.IsNullOrEmpty(address.FormattedText))
                validationMessage = "Please enter an IP address, IP range, IP subnet or computer name";
            else if (address.IsRange && address.First > address.Last)
                validationMessage = string.Format("The range {0} starts after it ends", address.FormattedText);
            return validationMessage == null;
        }

        public bool Validate2(IpAddressWrapper address, out string validationMessage)
        {
            validationMessage = null;
            if (address.Count > MaxAddresses)
                validationMessage = string.Format("{0} holds {1} addresses; at most {2} can be scanned at once", address.FormattedText, address.Count, MaxAddresses);
            return validationMessage == null;
        }
    }
}
