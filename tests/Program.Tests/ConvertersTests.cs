/*
 * Checks that BoolConverter shows null, true and false as its NullValue text, "Yes" and "No". It
 * also checks that text is read back without regard to case, and that unrecognised text counts as
 * false.
 */
using Elretra.Tools.Ui.Converters;
using Xunit;

namespace Program.Tests
{
    public class ConvertersTests
    {
        [Fact]
        public void BoolConverterTurnsBoolsIntoYesNoTextAndBack()
        {
            var converter = new BoolConverter { NullValue = "Unknown" };
            Assert.Equal(("Unknown", "Yes", "No"), (converter.Convert(null), converter.Convert(true), converter.Convert(false)));
            Assert.Null(converter.ConvertBack(null));
            // The NullValue text in another case still gives null.
            Assert.Null(converter.ConvertBack("UNKNOWN"));
            Assert.True(converter.ConvertBack("yes"));
            Assert.False(converter.ConvertBack("No"));
            Assert.False(converter.ConvertBack("maybe"));
        }
    }
}
