using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GarneVel.CleanYourDevice.Utilities;
using Xunit;

namespace GarneVel.CleanYourDevice.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void EnglishFileHoldsEveryIdThatMultiLanguageReads()
        {
            Assembly program = typeof(LanguageParser).Assembly;
            Dictionary<string, string> strings;
            using (Stream stream = program.GetManifestResourceStream("GarneVel.CleanYourDevice.Resources.QuickClean-en.xml"))
            {
                Assert.NotNull(stream);
                strings = LanguageParser.ParseLanguageXML(stream);
            }

            // MultiLanguage.init reads each Id into the property of the same name.
            var ids = program.GetType("GarneVel.CleanYourDevice.Utilities.MultiLanguage")
                .GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(p => p.Name).ToList();
            Assert.NotEmpty(ids);
            Assert.All(ids, id => Assert.False(string.IsNullOrWhiteSpace(strings.GetValueOrDefault(id)), id));
        }

        [Fact]
        public void ParserSkipsStringsWithoutIdOrValue()
        {
            string xml = "<LocalInfo><String Id=\"A\" value=\"a\"/><String value=\"b\"/><String Id=\"C\"/><String id=\"D\" value=\"d\"/></LocalInfo>";
            var strings = LanguageParser.ParseLanguageXML(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

            Assert.Equal(new Dictionary<string, string> { { "A", "a" } }, strings);
        }
    }
}
