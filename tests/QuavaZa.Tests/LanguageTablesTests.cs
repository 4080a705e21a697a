using Common.lang;
using Xunit;

namespace QuavaZa.Tests
{
    public class LanguageTablesTests
    {
        [Fact]
        public void EachTableBuildsWithAllItsEntries()
        {
            Assert.Equal(115, EnglishUs.Default.Count);
            Assert.Equal(115, ChineseHongKongStrings.Default.Count);
            Assert.Equal(85, JapaneseStrings.Default.Count);
        }
    }
}
