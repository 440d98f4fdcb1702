/*
 * Reads frames synchronously, passing one byte at a time from the stream to a DataFrameDecoder.
 */
using System;
using System.IO;

namespace Ixsalia.Communication {
	public class DataFrameReader {
		private Stream baseStream;
		
		private DataFrameDecoder decoder;

		public Stream BaseStream {
			get {
				return baseStream;
			}
		}

		public DataFrameReader(Stream baseStream) {
			this.baseStream = baseStream;
			
			decoder = new DataFrameDecoder();
		}

		/// <summary>
		/// Blocks until a frame passes its CRC check, and returns null at end of stream.
		/// </summary>
		public byte[] Read() {
			byte[] payload = null;
			
			bool isFinished = false;
			while(!isFinished) {
				int b = baseStream.ReadByte();
				
				if(0 <= b) {
					if((payload = decoder.Decode((byte) b)) != null) {
						isFinished = true;
					}
				} else {
					isFinished = true;
				}
			}
			
			return payload;
		}

		/// <summary>
		/// Returns up to 512 raw bytes without decoding them, trimmed to the count read. These
		/// bytes never reach the decoder.
		/// </summary>
		public byte[] Read512() {
			byte[] bytes = new byte[512];
			int count = baseStream.Read(bytes, 0, 512);

			Array.Resize(ref bytes, count);
			
			return bytes;
		}
	}
}
