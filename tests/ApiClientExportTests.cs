using MovieMaker.Communication;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace MovieMaker.ExportModule.Tests
{
    /// <summary>
    /// An export through ApiClient as the export window's view model runs it. Both tests use the
    /// engine's one set of export callbacks, so they share this class and run one at a time.
    /// </summary>
    public class ApiClientExportTests : IDisposable
    {
        private readonly string _savePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".mp4");
        private readonly TaskCompletionSource<bool> _completed = new TaskCompletionSource<bool>();
        private double _percentage;

        public ApiClientExportTests()
        {
            ApiClient.SetExportEvent(result => _completed.TrySetResult(result), message => _completed.TrySetException(new IOException(message)), percentage => _percentage = percentage, elapsed => { });
            ApiClient.Export(EPort.PC, _savePath, null, null, null, null, 1, "00:00:02", false, true, null, false);
        }

        public void Dispose()
        {
            File.Delete(_savePath);
        }

        /// <summary>
        /// The export's completion result, failing the test when none comes within 30 seconds.
        /// </summary>
        private async Task<bool> Completion()
        {
            Assert.Same(_completed.Task, await Task.WhenAny(_completed.Task, Task.Delay(TimeSpan.FromSeconds(30))));
            return await _completed.Task;
        }

        [Fact]
        public async Task ExportWritesTheFileAndCompletesAtOneHundredPercent()
        {
            Assert.True(await Completion());
            Assert.Equal(100, _percentage);
            Assert.True(File.Exists(_savePath));
        }

        [Fact]
        public async Task CancelDuringAnExportCompletesFalseAndLeavesNoFile()
        {
            ApiClient.CancelExport();

            Assert.False(await Completion());
            Assert.False(File.Exists(_savePath));
        }
    }
}
