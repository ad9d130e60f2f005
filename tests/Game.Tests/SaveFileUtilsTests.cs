/*
 * Pins the save-file helpers: a compressed save decompresses back to the same text, text that was
 * never compressed passes through decompression unchanged, and a long save is split into numbered
 * keys under a package limit.
 */
using System.Collections.Generic;
using System.Text;
using Evrivik.RCTM.Utils;
using Xunit;

namespace Game.Tests
{
    // The cloud save: the save string is gzip+Base64 compressed, then cut into numbered keys.
    public class SaveFileUtilsTests
    {
        /// <summary>
        /// The ö checks that a non-ASCII character survives the round trip.
        /// </summary>
        private const string Save = "{\"coins\":1250,\"tickets\":7,\"park\":{\"name\":\"Söderpark\",\"rides\":[3,5,8]}}";

        [Fact]
        public void CompressedSaveComesBackWhole()
        {
            string compressed = SaveFileUtils.CompressSaveFileString(Save);

            Assert.NotEqual(Save, compressed);
            Assert.True(SaveFileUtils.IsStringCompressed(compressed));
            Assert.Equal(Save, SaveFileUtils.DecompressSaveFileString(compressed));
        }

        [Theory]
        [InlineData(Save)]
        [InlineData("abcd")]
        [InlineData("")]
        public void TextThatIsNotCompressedComesBackUnchanged(string text)
        {
            // Decompression hands back its input as is when that input isn't compressed, the empty
            // string included.
            Assert.Equal(text, SaveFileUtils.DecompressSaveFileString(text));
        }

        [Fact]
        public void LongSaveIsCutIntoNumberedKeysOfAtMostThePackageSize()
        {
            int size = SaveFileUtils.MAX_PACKAGE_SIZE;
            // Two full packages plus 100 characters give three packages: Park0 all a, Park1 all b,
            // Park2 the 100 c.
            string save = new string('a', size) + new string('b', size) + new string('c', 100);
            var data = new Dictionary<string, string>();

            // With the last argument false, no count is put in front, so the pieces join back into
            // the save.
            int count = SaveFileUtils.AddPackagesToDictionary(data, new StringBuilder("Park"), new StringBuilder(save), SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED, false);

            Assert.Equal(3, count);
            Assert.Equal(new[] { "Park0", "Park1", "Park2" }, data.Keys);
            Assert.All(data.Values, chunk => Assert.True(chunk.Length <= size));
            Assert.Equal(save, data["Park0"] + data["Park1"] + data["Park2"]);
        }

        [Fact]
        public void FirstPackageCarriesThePackageCountWhenAsked()
        {
            string save = new string('x', SaveFileUtils.MAX_PACKAGE_SIZE + 1);
            var data = new Dictionary<string, string>();

            SaveFileUtils.AddPackagesToDictionary(data, new StringBuilder("Park"), new StringBuilder(save), SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED, true);

            // Size + 1 characters need two packages, and the "2" is placed before the first
            // package's data, so Park0 ends up one character longer than the package size.
            Assert.Equal("2" + new string('x', SaveFileUtils.MAX_PACKAGE_SIZE), data["Park0"]);
            Assert.Equal("x", data["Park1"]);
        }

        [Fact]
        public void SaveNeedingTooManyPackagesWritesNothingButReportsTheCount()
        {
            string save = new string('x', SaveFileUtils.MAX_PACKAGE_SIZE * 3);
            var data = new Dictionary<string, string>();

            // Exactly three packages are needed and three is the limit passed, yet nothing is
            // written; the needed count is still returned.
            int count = SaveFileUtils.AddPackagesToDictionary(data, new StringBuilder("Park"), new StringBuilder(save), 3, false);

            Assert.Equal(3, count);
            Assert.Empty(data);
        }
    }
}
