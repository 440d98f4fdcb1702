/*
 * Rebuilds frames one received byte at a time with a state machine: STX, two length bytes (high
 * first), the payload, then two CRC bytes, all DLE-escaped. Every unescaped byte after STX goes
 * through the running CRC. Decode returns the payload only when the check at the last CRC byte
 * passes, and returns null otherwise.
 */
namespace Ixsalia.Communication {
	internal class DataFrameDecoder {
		public const int MAX_PAYLOAD_LENGTH = 0xFFFF;	//arbitrary chosen
		
		private DLEDecoder dleDecoder;
		
		private CRC16 crc;
		
		private int payloadLength;
		private int payloadIndex;
		private byte[] payload;
		
		private enum State : int {
			WAIT_FOR_STX,
			LENGTH_HIGH,
			LENGTH_LOW,
			READ_DATA,
			CRC_HIGH,
			CRC_LOW,
		}
		
		private State state;

		public DataFrameDecoder() {
			this.state = State.WAIT_FOR_STX;
			this.crc = new CRC16();
			
			this.dleDecoder = new DLEDecoder();
		}
		
		public byte[] Decode(byte b) {
			// Any byte received while waiting, and an STX in any other state, starts a new frame.
			// The encoder writes STX only at a frame start, so a partial frame is dropped at that
			// point.
			byte[] result = null;

			//wait till stx received
			if(State.WAIT_FOR_STX != state
				&& DLEEncoding.STX != b) {
				
				//decode dle
				int n = dleDecoder.Decode(b);
				//skip if current byte is part of a dle sequence
				if(0 <= n) {
					result = Process((byte) n);
				}
			} else {
				//reset all decoders
				crc.Reset();
				dleDecoder.Reset();
				
				state = State.LENGTH_HIGH;
			}
			
			return result;
		}
		
		private byte[] Process(byte b) {
			byte[] result = null;
			
			//process crc
			crc.Process(b);

			//state dependend stuff
			switch(state) {
			case State.LENGTH_HIGH :
				payloadLength = b;
				state = State.LENGTH_LOW;
				break;
			case State.LENGTH_LOW :
				payloadLength <<= 8;
				payloadLength += b;
				if(payloadLength <= MAX_PAYLOAD_LENGTH) {
					payload = new byte[payloadLength];
					
					payloadIndex = 0;

					// A zero length skips straight to the CRC bytes and leaves the payload empty.
					state = 0 < payloadLength ? State.READ_DATA : State.CRC_HIGH;
				} else {
					//payload not supported
					state = State.WAIT_FOR_STX;
				}
				break;
			case State.READ_DATA :
				payload[payloadIndex++] = b;
				
				if(payloadIndex >= payloadLength) {
					state = State.CRC_HIGH;
				}
				break;
			case State.CRC_HIGH :
				state = State.CRC_LOW;
				break;
			case State.CRC_LOW :
				//skip [stx]
				state = State.WAIT_FOR_STX;
				// Two zero bytes after the received CRC give zero only when that CRC matches the
				// writer's. A frame that fails this check is dropped silently.
				if(crc.Process((byte) 0).Process((byte) 0).Checksum == 0) {
					result = payload;
				}
				break;
			}

			return result;
		}
	}
}
