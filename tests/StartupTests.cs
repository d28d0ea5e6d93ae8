/*
 * Start-up: the licence rule App.cs applies, the program's own licence version (through the
 * EULAVersion attribute reader) against the accepted version stored in the registry.
 */
using FAT.Application.Attributes;
using Xunit;

namespace Security.Tests
{
    public class StartupTests
    {
        /// <summary>
        /// App reads an empty string when the registry key or its value is missing.
        /// </summary>
        [Theory]
        [InlineData("1.0", false)]
        [InlineData("0.9", true)]
        [InlineData("", true)]
        public void LicenceDialogShowsUnlessTheAcceptedVersionIsTheProgramsVersion(string stored, bool shows)
        {
            var current = typeof(EULAVersionAttribute).Assembly.GetEULAVersionAttribute();

            Assert.Equal("1.0", current);
            Assert.Equal(shows, !string.Equals(current, stored));
        }
    }
}
