using System.Text;
using StringLeakTest;
using Xunit;

public class StringBuilderExtensionsTests
{
    [Fact]
    public void ConcatPadsAndWritesDigitsInTheGivenBase()
    {
        // 255 in base 16 is FF, padded on the left with '0' to a width of 4.
        Assert.Equal("00FF", new StringBuilder().Concat(255u, 4u, '0', 16u).ToString());
        Assert.Equal("-42", new StringBuilder().Concat(-42).ToString());
        // Zero still writes one digit.
        Assert.Equal("0", new StringBuilder().Concat(0u).ToString());
    }
}
