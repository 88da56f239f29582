using MovieMaker.Communication;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MovieMaker.ExportModule.Tests
{
    /// <summary>
    /// An export through ApiClient as the export window's view model runs it. The tests use the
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
        }

        public void Dispose()
        {
            File.Delete(_savePath);
        }

        /// <summary>
        /// Starts an export with no synchronization context, so the engine calls back in order on
        /// its worker, as a WPF dispatcher would: xunit's context runs posted callbacks in parallel.
        /// </summary>
        private static void Export(string savePath)
        {
            SynchronizationContext.SetSynchronizationContext(null);
            ApiClient.Export(EPort.PC, savePath, null, null, null, null, 1, "00:00:02", false, true, null, false);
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
            Export(_savePath);

            Assert.True(await Completion());
            Assert.Equal(100, _percentage);
            Assert.True(File.Exists(_savePath));
        }

        [Fact]
        public async Task CancelDuringAnExportCompletesFalseAndLeavesNoFile()
        {
            Export(_savePath);
            ApiClient.CancelExport();

            Assert.False(await Completion());
            Assert.False(File.Exists(_savePath));
        }

        [Fact]
        public async Task AnEngineErrorReachesTheErrorCallbackInsteadOfCompletion()
        {
            Export(Path.Combine(_savePath, "no such folder", "movie.mp4"));

            await Assert.ThrowsAsync<IOException>(Completion);
        }
    }
}
