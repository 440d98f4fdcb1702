/*
 * Decodes frames from a stream in the background. The constructor starts an asynchronous read, and
 * each completion passes the received bytes to a DataFrameDecoder, raises ReceiveDataFrame for
 * every valid frame and then starts the next read. A lock on the instance keeps Stop and the
 * callback from running at the same time.
 */
using System;
using System.IO;

namespace Ixsalia.Communication {
	public class AsyncDataFrameReader {
		private Stream baseStream;
		
		private DataFrameDecoder decoder;
		private byte[] buffer;		
		private IAsyncResult asyncResult;
		private bool stopped;
		
		public Stream BaseStream {
			get {
				return baseStream;
			}
		}
		
		public event EventHandler<ReceiveDataFrameEventArgs> ReceiveDataFrame;
		
		public AsyncDataFrameReader(Stream baseStream) : this(baseStream, 4096) {
		}
		
		public AsyncDataFrameReader(Stream baseStream, int bufferSize) {
			this.baseStream = baseStream;
			
			buffer = new byte[bufferSize];			
			decoder = new DataFrameDecoder();
			
			// Reading starts here, so frames that finish before a handler is attached to
			// ReceiveDataFrame are decoded and then dropped.
			asyncResult = baseStream.BeginRead(buffer, 0, buffer.Length, OnReceiveData, null);
		}
		
		public void Stop() {
			lock(this) {
				stopped = true;
			}
		}
		
		private void OnReceiveData(IAsyncResult asyncResult) {			
			//wait till another fired event is finished
			lock(this) {
				if(stopped) {
					return;
				}
				// A count of zero means end of stream, which ends the reading.
				int count = baseStream.EndRead(asyncResult);
				if(0 < count) {
					// All bytes are decoded before the next read starts, because that read refills
					// the same buffer. Checking stopped per byte lets a handler's Stop call end
					// decoding partway through the buffer.
					for(int i = 0; i < count && !stopped; i++) {
						byte[] payload = decoder.Decode(buffer[i]);
						if(null != payload) {
							FireReceiveDataFrame(payload);
						}
					}
					
					//continue asynchronous read
					this.asyncResult = baseStream.BeginRead(buffer, 0, buffer.Length, OnReceiveData, null);
				}
			}
		}
		
		private void FireReceiveDataFrame(byte[] payload) {
			var handler = ReceiveDataFrame;
			if(null != handler) {
				handler(this, new ReceiveDataFrameEventArgs(payload));
			}
		}
		
		public class ReceiveDataFrameEventArgs : EventArgs {
			public readonly byte[] Payload;
			public ReceiveDataFrameEventArgs(byte[] payload) {
				this.Payload = payload;
			}
		}
	}
}
