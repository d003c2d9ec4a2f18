/*
 * Runs ScanTagService end to end against the pen driver, choosing which tag it sees through a file
 * named in the process environment. It waits for the service's answer on the event aggregator.
 * Each test gets its own temporary folder and environment setting, created in the constructor and
 * removed in Dispose. A test subscribes a TaskCompletionSource, starts the scan, and races the
 * event against a ten-second delay, so a missing publication fails instead of hanging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ElneRa.Core.Events;
using ElneRa.Core.Hardware.Max2;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using Prism.Events;
using Xunit;

namespace ElneRa.Tests
{
    /// <summary>
    /// ScanTagService and RdPenMini against the pen driver's stand-in (stubs/iiddrv30_pro), which
    /// reads the presented tag from the file ELNERA_RFID_TAG_FILE names.
    /// </summary>
    public sealed class ScanTagServiceTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// A fresh GUID per test instance keeps separate runs from sharing tag files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "elnera-rfid-" + Guid.NewGuid().ToString("N"));
        private readonly EventAggregator _eventAggregator = new EventAggregator();

        public ScanTagServiceTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Cleared before the folder is deleted, so no later test inherits a path into it.
            unsetenv("ELNERA_RFID_TAG_FILE");
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task PresentedTagIsPublished()
        {
            var tagFile = Path.Combine(_folder, "tag");
            // Written in lower case; the assert below expects the published tag in upper case.
            File.WriteAllText(tagFile, "e0040150a1b2c3d4");
            UseTagFile(tagFile);
            var received = new TaskCompletionSource<string>();
            // Passing true keeps a strong reference to the lambda, which Prism otherwise holds
            // weakly and could drop before the event fires. TrySetResult ignores any later
            // publication.
            _eventAggregator.GetEvent<TagReceivedEvent>().Subscribe(tag => received.TrySetResult(tag), true);

            new ScanTagService(_eventAggregator, new TestSettings { ScanTimeoutInSeconds = 10 }).StartScan();

            // Assert.Same passes only if the event's task finished before the ten-second delay.
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(Wait)));
            Assert.Equal("E0040150A1B2C3D4", received.Task.Result);
        }

        [Fact]
        public async Task PenThatCannotConnectIsReported()
        {
            // The "unplugged" folder is never created, so the named tag file cannot exist.
            UseTagFile(Path.Combine(_folder, "unplugged", "tag"));
            var reported = new TaskCompletionSource<Exception>();
            _eventAggregator.GetEvent<CouldNotConnectRFIDEvent>().Subscribe(e => reported.TrySetResult(e), true);

            new ScanTagService(_eventAggregator, new TestSettings { ScanTimeoutInSeconds = 10 }).StartScan();

            Assert.Same(reported.Task, await Task.WhenAny(reported.Task, Task.Delay(Wait)));
        }

        /// <summary>
        /// The driver reads the process environment, which Environment.SetEnvironmentVariable does
        /// not change on Linux.
        /// </summary>
        private static void UseTagFile(string path) => Assert.Equal(0, setenv("ELNERA_RFID_TAG_FILE", path, 1));

        /// <summary>
        /// setenv returns 0 on success, and overwrite 1 replaces any value left by an earlier test.
        /// </summary>
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        [DllImport("libc")]
        private static extern int unsetenv(string name);
    }
}
