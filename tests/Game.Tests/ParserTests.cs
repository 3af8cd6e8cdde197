/*
 * Checks the text parsers on small inputs: property lines split at the first equals sign, comma
 * lists with or without their empty entries, and an enum parse that is case-sensitive and leaves
 * the default value when it fails.
 */
using MELROREN.Properties;
using Xunit;

namespace Game.Tests
{
    public class ParserTests
    {
        private enum Rarity
        {
            Common,
            Rare
        }

        [Fact]
        public void PropertyFileCommentsFirstEqualsCsvAndEnums()
        {
            // Comment lines and lines without an equals sign are dropped, and keys and values are
            // trimmed. Of the two a.c lines, the later value wins.
            var parsed = Parser.ParsePropertyFileFormat("# a.b=skipped\na.b = x=y \r\nno equals sign\na.c=1\na.c=2");
            Assert.Equal(2, parsed.Count);
            Assert.Equal("x=y", parsed["a.b"]);
            Assert.Equal("2", parsed["a.c"]);

            Assert.Equal(new[] { "a", "b" }, Parser.ParseCSV(",a,,b,", false));
            Assert.Equal(new[] { "", "a", "", "b", "" }, Parser.ParseCSV(",a,,b,", true));

            Rarity rarity;
            Assert.True(Parser.EnumParse("Rare", out rarity));
            Assert.Equal(Rarity.Rare, rarity);
            Assert.False(Parser.EnumParse("rare", out rarity));
            Assert.Equal(Rarity.Common, rarity);
            Assert.False(Parser.EnumParse(null, out rarity));
        }
    }
}
