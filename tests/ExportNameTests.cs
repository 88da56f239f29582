/*
 * Checks FileSystem.ReName in a new temporary folder, which is deleted at the end: a free path
 * comes back unchanged, and a taken one gets the first free number.
 */
using MovieMaker.Common.Utls;
using System.IO;
using Xunit;

namespace MovieMaker.ExportModule.Tests
{
    /// <summary>
    /// The rule under ExportFromWPFVM.ValidateExportName: an export never overwrites a file.
    /// </summary>
    public class ExportNameTests
    {
        [Fact]
        public void ReNameKeepsAFreePathAndNumbersATakenOne()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var path = Path.Combine(folder, "My Movie.mp4");

            Assert.Equal(path, FileSystem.ReName(path));

            File.WriteAllText(path, "");
            File.WriteAllText(Path.Combine(folder, "My Movie (1).mp4"), "");
            // With (1) also taken, the expected result is (2).
            Assert.Equal(Path.Combine(folder, "My Movie (2).mp4"), FileSystem.ReName(path));

            Directory.Delete(folder, true);
        }
    }
}
