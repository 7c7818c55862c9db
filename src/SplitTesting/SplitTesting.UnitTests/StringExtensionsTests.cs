/*
 * Checks two string helpers. LowerizeFirstLetter lowercases just the first character, and
 * ContainsOnlyAllowedCharacters accepts letters, digits, underscores and both slashes but rejects
 * a hyphen.
 */
using SplitTesting.Extensions;
using Xunit;

namespace SplitTesting.UnitTests
{
    public class StringExtensionsTests
    {
        [Fact]
        public void LowerizeFirstLetterLowersOnlyTheFirstLetter()
        {
            Assert.Equal("megaPackButtonTimer", "MegaPackButtonTimer".LowerizeFirstLetter());
        }

        [Theory]
        [InlineData("Ab_09/z\\Z", true)]
        [InlineData("a-b", false)]
        public void ContainsOnlyAllowedCharactersAcceptsDigitsLettersUnderscoreAndSlashes(string value, bool allowed)
        {
            Assert.Equal(allowed, value.ContainsOnlyAllowedCharacters());
        }
    }
}
