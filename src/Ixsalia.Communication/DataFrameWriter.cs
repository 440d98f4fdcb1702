/*
 * Writes each payload as one frame. The 2-byte big-endian length, the payload and a CRC over both
 * are joined and passed to DLEEncoder, which adds STX and escapes control bytes. DataFrameDecoder
 * reverses these steps.
 */
using System;
using System.IO;

namespace Ixsalia.Communication {
	public class DataFrameWriter {
		private Stream baseStream;

		public Stream BaseStream {
			get {
				return baseStream;
			}
		}

		public DataFrameWriter(Stream baseStream) {
			this.baseStream = baseStream;
		}
		
		public DataFrameWriter Write(byte[] payload) {
			byte[] encodedFrame = Encode(payload);
			baseStream.Write(encodedFrame, 0, encodedFrame.Length);
			
			return this;
		}
		
		/// <summary>
		/// A payload over 65535 bytes does not fit the 2-byte length field and is refused.
		/// </summary>
		private byte[] Encode(byte[] payload) {
			if(payload.Length > ushort.MaxValue) {
				throw new ArgumentException("Payload longer than 65535 bytes.", "payload");
			}
			ushort length = (ushort) payload.Length;
			
			byte highLength = HighByte(length);
			byte lowLength = LowByte(length);
			
			CRC16 crc = new CRC16();
			// These two trailing zeros pair with the zeros DataFrameDecoder appends after the
			// received checksum, which brings its result to zero for an intact frame.
			ushort checksum = crc
				.Process(highLength)
				.Process(lowLength)
				.Process(payload)
				.Process((byte) 0)
				.Process((byte) 0).Checksum;
			byte highChecksum = HighByte(checksum);
			byte lowChecksum = LowByte(checksum);
			
			// For example, payload {0x10} gives 0x00, 0x01, 0x10, CRC high, CRC low, and encoding
			// then turns the payload byte 0x10 into 0x10 0x90.
			byte[] unencodedFrame = new byte[payload.Length + 4];
			unencodedFrame[0] = highLength;
			unencodedFrame[1] = lowLength;
			Array.Copy(payload, 0, unencodedFrame, 2, payload.Length);
			unencodedFrame[length + 2] = highChecksum;
			unencodedFrame[length + 3] = lowChecksum;
			
			return DLEEncoder.Encode(unencodedFrame);
		}

		/// <summary>
		/// For example, 0x1234 gives 0x12 here and 0x34 from LowByte.
		/// </summary>
		private byte HighByte(ushort i) {
			return (byte) ((i & 0xFF00) >> 8); 
		}

		private byte LowByte(ushort i) {
			return (byte) (i & 0x00FF); 
		}
	}
}
