/*
 * Undoes DLE escaping one byte at a time. Escape bytes come back negative so the caller can skip
 * them.
 */
namespace Ixsalia.Communication {
	internal class DLEDecoder {
		private bool isEscaped;

		public DLEDecoder() {
			Reset();
		}
		
		public DLEDecoder Reset() {
			isEscaped = false;
			return this;
		}
		
		public int Decode(byte b) {
			if(!isEscaped) {
				if(DLEEncoding.IsControlChar(b)) {
					//returns as negative
					isEscaped = true;
					return -b;
				} else {
					return b;
				}
			} else {
				isEscaped = false;
				// For example, 0x90 becomes 0x10.
				return b & 0x7F;
			}
		}
	}
}
