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
        public void EveryLanguageFileHoldsEveryIdThatMultiLanguageReads()
        {
            Assembly program = typeof(LanguageParser).Assembly;
            const string prefix = "GarneVel.CleanYourDevice.Resources.QuickClean-";
            var files = program.GetManifestResourceNames().Where(n => n.StartsWith(prefix) && n.EndsWith(".xml")).ToList();
            // App.PrepareLocalizationResources asks for these names; ar and he turn on right-to-left.
            Assert.Subset(files.ToHashSet(), new[] { "en", "ar", "he" }.Select(l => prefix + l + ".xml").ToHashSet());

            // MultiLanguage.init reads each Id into the property of the same name.
            var ids = program.GetType("GarneVel.CleanYourDevice.Utilities.MultiLanguage")
                .GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(p => p.Name).ToList();
            Assert.NotEmpty(ids);
            foreach (string file in files)
            {
                Dictionary<string, string> strings;
                using (Stream stream = program.GetManifestResourceStream(file))
                {
                    strings = LanguageParser.ParseLanguageXML(stream);
                }
                Assert.All(ids, id => Assert.False(string.IsNullOrWhiteSpace(strings.GetValueOrDefault(id)), file + ": " + id));
            }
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
