/*
 * Tests the framing layer: CRC16 checksums, the exact escaped bytes DataFrameWriter produces,
 * DataFrameReader's frame and raw-chunk reads, and AsyncDataFrameReader's event over a real
 * loopback socket. Most tests write frames with DataFrameWriter into a MemoryStream, rewind it and
 * read them back, so writer and reader are checked against each other. Only the escape test fixes
 * the bytes on the wire.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Ixsalia.Communication.Tests {
	public class CommunicationTests {
		private static readonly byte[] Check = { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39 };
		
		[Fact]
		public void ChecksumIsTheSameByEitherCall() {
			Assert.Equal(0x8521, CRC16.GetChecksum(Check));
			// Reset discards the effect of 0xAB, so the chained result must match the one-shot
			// GetChecksum; each call returns the same CRC16, which allows the chaining.
			Assert.Equal(0x8521, new CRC16().Process(0xAB).Reset().Process(Check).Checksum);
		}
		
		[Fact]
		public void WriteEscapesControlBytes() {
			var stream = new MemoryStream();
			new DataFrameWriter(stream).Write(new byte[] { 0x02, 0x10, 0x41 });
			// After the leading 0x02 0x00 0x03, the payload's 0x02 and 0x10 each appear as 0x10
			// followed by the byte with its high bit set (0x82, 0x90), and 0x41 passes through
			// unchanged.
			Assert.Equal(new byte[] { 0x02, 0x00, 0x03, 0x10, 0x82, 0x10, 0x90, 0x41, 0x85, 0xAE }, stream.ToArray());
		}
		
		[Fact]
		public void ReadReturnsEachPayloadThenNull() {
			var stream = new MemoryStream();
			new DataFrameWriter(stream).Write(new byte[] { 0x02, 0x10, 0x41 }).Write(new byte[0]);
			// Writing left the position at the end, so the reader would see nothing without this
			// rewind.
			stream.Position = 0;
			var reader = new DataFrameReader(stream);
			Assert.Equal(new byte[] { 0x02, 0x10, 0x41 }, reader.Read());
			// An empty frame gives an empty array, not null; only the end of the stream gives
			// null.
			Assert.Empty(reader.Read());
			Assert.Null(reader.Read());
		}
		
		[Fact]
		public void ReadSkipsBadChecksumAndCutFrame() {
			var stream = new MemoryStream();
			var writer = new DataFrameWriter(stream);
			writer.Write(new byte[] { 1, 2, 3 });
			// Overwrites the last byte of the first frame with 0, so that frame no longer
			// verifies.
			stream.Position--;
			stream.WriteByte(0);
			writer.Write(new byte[] { 4, 5, 6 });
			// Cuts the last two bytes off the {4, 5, 6} frame; MemoryStream also pulls the
			// position back, so the next frame is appended right after the cut.
			stream.SetLength(stream.Length - 2);
			writer.Write(new byte[] { 7 });
			stream.Position = 0;
			// A single Read returns {7}, proving that both damaged frames ahead of it were
			// skipped.
			Assert.Equal(new byte[] { 7 }, new DataFrameReader(stream).Read());
		}
		
		[Fact]
		public void Read512ReturnsRawBytesInChunks() {
			var bytes = Enumerable.Range(0, 600).Select(i => (byte) i).ToArray();
			var reader = new DataFrameReader(new MemoryStream(bytes));
			// The 600 raw bytes (values wrap after 255) come back as 512, then the remaining 88,
			// then an empty array at the end of the stream, not null as Read gives.
			Assert.Equal(bytes.Take(512), reader.Read512());
			Assert.Equal(bytes.Skip(512), reader.Read512());
			Assert.Empty(reader.Read512());
		}
		
		[Fact]
		public async Task AsyncReaderRaisesFramesUntilStopOrEndOfStream() {
			// Port 0 lets the system pick a free port. The listener is stopped once the single
			// connection is accepted.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			using var client = new TcpClient();
			client.Connect(IPAddress.Loopback, ((IPEndPoint) listener.LocalEndpoint).Port);
			using var server = listener.AcceptTcpClient();
			listener.Stop();
			
			// The reader raises its event on another thread; the BlockingCollection hands the
			// payloads to the test, and the 5000 ms timeouts keep a missing frame from hanging the
			// run.
			var frames = new BlockingCollection<byte[]>();
			var reader = new AsyncDataFrameReader(server.GetStream());
			reader.ReceiveDataFrame += (sender, e) => frames.Add(e.Payload);
			var writer = new DataFrameWriter(client.GetStream());
			writer.Write(new byte[] { 0x02, 0x41 }).Write(new byte[0]);
			Assert.True(frames.TryTake(out var payload, 5000));
			Assert.Equal(new byte[] { 0x02, 0x41 }, payload);
			Assert.True(frames.TryTake(out payload, 5000));
			Assert.Empty(payload);
			
			// Stop runs on a worker task with a 5-second limit, so a Stop that never returns fails
			// the test instead of blocking it.
			await Task.Run(reader.Stop).WaitAsync(TimeSpan.FromSeconds(5));
			writer.Write(new byte[] { 1 });
			Assert.False(frames.TryTake(out payload, 500));
			
			// Shutting down the client's send side ends the server stream, so this second reader,
			// which has no handler, reaches end of stream. The delay gives it time to do so before
			// the sockets are disposed.
			new AsyncDataFrameReader(server.GetStream());
			client.Client.Shutdown(SocketShutdown.Send);
			await Task.Delay(500);
		}
	}
}
