/*
 * Checks that each LCP100 call sends the right request frame and reads the answer correctly. It
 * uses DeviceStream, a fake stream that replays prepared answer frames and records what the driver
 * writes. Each case builds a DeviceStream with its answers first, runs one call, then decodes the
 * recorded bytes back into a request payload with DataFrameReader.
 */
using System;
using System.IO;
using Ixsalia.Communication;
using Xunit;

namespace Ixsalia.LCP100.Tests
{
    public class LCP100Tests
    {
        /// <summary>
        /// Pairs each call with the payload it must send. Page numbers and counts go out as two
        /// bytes, high byte first: SavePage(0x0123, {9, 8}) sends 'p', 0x01, 0x23, then the data
        /// unchanged.
        /// </summary>
        public static TheoryData<Func<LCP100, bool>, byte[]> Commands = new TheoryData<Func<LCP100, bool>, byte[]>
        {
            { lcp => lcp.ClearDisplay(), new byte[] { 0x65 } },
            { lcp => lcp.ShowTestImage(), new byte[] { 0x74 } },
            { lcp => lcp.SendCommand(0xA5), new byte[] { 0x63, 0xA5 } },
            { lcp => lcp.SendData(0x10), new byte[] { 0x64, 0x10 } },
            { lcp => lcp.SwitchBacklightOn(), new byte[] { 0x7A, 0x01 } },
            { lcp => lcp.SwitchBacklightOff(), new byte[] { 0x7A, 0x00 } },
            { lcp => lcp.SavePage(0x0123, new byte[] { 9, 8 }), new byte[] { (byte)'p', 0x01, 0x23, 9, 8 } },
            { lcp => lcp.ShowPage(0x0102, 0x0304), new byte[] { (byte)'s', 0x01, 0x02, 0x03, 0x04 } },
        };

        [Theory]
        [MemberData(nameof(Commands))]
        public void CommandSendsRequestAndReturnsAck(Func<LCP100, bool> command, byte[] request)
        {
            // A single 0x06 answer frame must make every command return true.
            var device = new DeviceStream(new byte[] { 0x06 });
            Assert.True(command(new LCP100(device)));
            Assert.Equal(request, device.Request());
        }

        [Fact]
        public void CommandReturnsFalseOnNak()
        {
            // A single 0x15 answer makes the command return false.
            Assert.False(new LCP100(new DeviceStream(new byte[] { 0x15 })).ClearDisplay());
        }

        [Fact]
        public void GetVersionReadsMajorAndMinor()
        {
            var device = new DeviceStream(new byte[] { 1, 2 });
            var version = new LCP100(device).GetVersion();
            // The two answer bytes map in order: 1 becomes Major and 2 becomes Minor.
            Assert.Equal(new byte[] { 1, 2 }, new[] { version.Major, version.Minor });
            Assert.Equal(new byte[] { (byte)'v' }, device.Request());
        }

        [Fact]
        public void LoadPageReturnsAnswer()
        {
            var device = new DeviceStream(new byte[] { 7, 6, 5 });
            Assert.Equal(new byte[] { 7, 6, 5 }, new LCP100(device).LoadPage(0x0102, 2));
            // Both the start page 0x0102 and the count 2 are sent as two bytes each, and the
            // answer bytes are returned unchanged.
            Assert.Equal(new byte[] { (byte)'l', 0x01, 0x02, 0x00, 0x02 }, device.Request());
        }

        [Fact]
        public void NoAnswerThrowsOrGivesEmptyPage()
        {
            // With no answer frames, Read on the fake returns 0 at once. GetVersion then throws,
            // while LoadPage gives an empty array instead.
            Assert.ThrowsAny<Exception>(() => new LCP100(new DeviceStream()).GetVersion());
            Assert.Empty(new LCP100(new DeviceStream()).LoadPage(0, 1));
        }

        /// <summary>
        /// Reads the device's answer frames and keeps what was sent.
        /// </summary>
        private class DeviceStream : Stream
        {
            /// <summary>
            /// Holds the answer frames already encoded, so the driver reads real frame bytes.
            /// </summary>
            private readonly MemoryStream answers = new MemoryStream();
            private readonly MemoryStream sent = new MemoryStream();

            public DeviceStream(params byte[][] frames)
            {
                var writer = new DataFrameWriter(answers);
                foreach (var frame in frames)
                {
                    writer.Write(frame);
                }
                // Rewinds after encoding so the driver's first read starts at the first answer.
                answers.Position = 0;
            }

            public byte[] Request()
            {
                // Copies the recorded bytes into a new stream each call, so every call decodes
                // only the first frame sent.
                return new DataFrameReader(new MemoryStream(sent.ToArray())).Read();
            }

            /// <summary>
            /// Once the prepared answers run out, this returns 0, which the driver sees as end of
            /// stream.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => answers.Read(buffer, offset, count);
            public override void Write(byte[] buffer, int offset, int count) => sent.Write(buffer, offset, count);
            public override bool CanRead => true;
            /// <summary>
            /// Reporting no seek and throwing on Length and Position limits the driver to plain
            /// reads and writes.
            /// </summary>
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
