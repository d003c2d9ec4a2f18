/*
 * Tests Max2Serial against the max2device program, which is started afresh from the test output
 * directory for each test. Its first line of output is the path of the pseudo-terminal it serves,
 * which becomes the saved COM port. Lines written to its standard input steer it: "corrupt" makes
 * it spoil the next reply and is acknowledged. SIGSTOP freezes the device to model a gauge that
 * doesn't answer, and Dispose closes the port before killing the device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ElneRa.Core.Hardware.Max2;
using ElneRa.Core.Models;
using ElneRa.Core.Services;
using Xunit;

namespace ElneRa.Tests
{
    /// <summary>
    /// Max2Serial against the MAX II stand-in (stubs/Max2Device) on a pseudo-terminal; the pty's
    /// modem lines come from the LD_PRELOAD shim that run-tests.sh sets.
    /// </summary>
    public sealed class Max2SerialTests : IDisposable
    {
        /// <summary>
        /// Handed to the device through MAX2_SERIAL and expected back from SerialNumber().
        /// </summary>
        private const string SerialNumber = "MX2-4711";

        private readonly Process _device;
        private readonly Max2Serial _serial;

        public Max2SerialTests()
        {
            var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "max2device"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.Environment["MAX2_SERIAL"] = SerialNumber;
            _device = Process.Start(start);
            // Reading this line blocks until the device has opened its terminal and printed the
            // path.
            _serial = new Max2Serial(new TestSettings { Max2ComPort = _device.StandardOutput.ReadLine() });
        }

        public void Dispose()
        {
            // The port is closed while the device still runs; a stopped device is also ended by
            // Kill.
            _serial.Close();
            _device.Kill();
            _device.WaitForExit();
            _device.Dispose();
        }

        [Fact]
        public void ConnectsThroughTheSavedPortAndReadsTheSerialNumber()
        {
            Assert.True(_serial.ConnectToMax2());
            Assert.Equal(SerialNumber, _serial.SerialNumber());
        }

        [Fact]
        public void GaugeThatDoesNotAnswerOnTheSavedPortIsNotOpened()
        {
            // A stopped process keeps its pseudo-terminal open, so the port exists but nothing on
            // it replies.
            kill(_device.Id, SigStop);

            Assert.False(_serial.Open());
            // A second attempt is refused as well, not treated as already open.
            Assert.False(_serial.Open());
        }

        [Fact]
        public void SetCommandIsAnsweredOkAndKept()
        {
            Assert.True(_serial.Open());

            // The value is expected to be accepted and then read back unchanged.
            Assert.True(_serial.Command(Max2Commands.GAIN_N, 52.5));
            Assert.Equal(52.5, _serial.ReadDouble(Max2Commands.GAIN_N));
        }

        [Fact]
        public void CommandWaitsAsLongAsItsTimeout()
        {
            Assert.True(_serial.Open());

            // Without its block, SETREF is refused only after the gauge's block timeout (over 1 s);
            // a command that stopped waiting earlier would leave the gauge reading the next one as
            // block.
            Assert.False(_serial.Command(Max2Commands.SETREF, 3000));
            Assert.True(_serial.Command(Max2Commands.GAIN_N, 52.5));
            // Through the interface, as Max2Thread sends it, a command waits its default timeout.
            Assert.True(((IMax2Serial)_serial).Command(Max2Commands.REDRAW));
        }

        [Fact]
        public void UnknownCommandIsAnsweredNg()
        {
            Assert.True(_serial.Open());

            Assert.False(_serial.Command("WOBBLE\r\n"));
        }

        [Fact]
        public void GraphIsRead()
        {
            Assert.True(_serial.Open());

            // A graph is expected to hold 250 values.
            Assert.Equal(250, _serial.ReadGraph().Length);
        }

        [Fact]
        public void GraphWithWrongChecksumIsRefused()
        {
            Assert.True(_serial.Open());
            CorruptNextReply();

            Assert.Null(_serial.ReadGraph());
        }

        [Fact]
        public void ReferenceWithWrongChecksumIsRefused()
        {
            Assert.True(_serial.Open());
            // Setting an approximate length and sampling first gives the device a reference, so
            // the corrupted reply is the reference itself.
            _serial.Command(Max2Commands.APPROXLEN_N, 80.0);
            _serial.Command(Max2Commands.SAMPLE);
            CorruptNextReply();

            Assert.Null(_serial.ReadReference());
        }

        [Fact]
        public void ReferenceWrittenIsReadBack()
        {
            Assert.True(_serial.Open());
            // Forty payload bytes of i * 7 that wrap at 256; for example, i = 37 gives 259, stored
            // as 3.
            var payload = Enumerable.Range(0, 40).Select(i => (byte)(i * 7)).ToArray();
            var reference = new byte[4 + payload.Length + 2];
            // The frame is two fixed header bytes and a big-endian total length (46, so 0x00 then
            // 0x2E), then the payload. It ends with the big-endian low 16 bits of the sum of every
            // byte before the checksum.
            reference[0] = 223;
            reference[1] = 200;
            reference[2] = (byte)(reference.Length >> 8);
            reference[3] = (byte)reference.Length;
            payload.CopyTo(reference, 4);
            var sum = (ushort)reference.Take(reference.Length - 2).Sum(b => b);
            reference[^2] = (byte)(sum >> 8);
            reference[^1] = (byte)sum;

            Assert.True(_serial.WriteReference(reference));
            Assert.Equal(reference, _serial.ReadReference());
        }

        [Fact]
        public void WithoutASavedPortNothingOpensAndNothingIsSent()
        {
            // An empty port name is expected to stop Open, Command and SerialNumber before
            // anything is sent.
            var serial = new Max2Serial(new TestSettings { Max2ComPort = "" });

            Assert.False(serial.Open());
            Assert.False(serial.Command(Max2Commands.REDRAW));
            Assert.Null(serial.SerialNumber());
        }

        /// <summary>
        /// 19 is SIGSTOP on Linux for x86 and ARM.
        /// </summary>
        private const int SigStop = 19;

        [DllImport("libc")]
        private static extern int kill(int pid, int signal);

        private void CorruptNextReply()
        {
            _device.StandardInput.WriteLine("corrupt");
            _device.StandardInput.Flush();
            // Waiting for the acknowledgement ensures the device has armed the corruption before
            // the next command reaches it.
            Assert.Equal("ok corrupt", _device.StandardOutput.ReadLine());
        }
    }
}
