/*
 * Prefixes a frame with STX and escapes every STX or DLE inside it as DLE followed by that byte
 * with its top bit set.
 */
namespace Ixsalia.Communication {
	internal class DLEEncoder {
		public static byte[] Encode(byte[] bytes) {
			// For example, {0x01, 0x10} gives 4 bytes: 0x02, 0x01, 0x10, 0x90.
			int length = bytes.Length + 1;
			foreach(byte b in bytes) {
				if(DLEEncoding.IsControlChar(b)) {
					length++;
				}
			}
			
			byte[] encodedBytes = new byte[length];
			encodedBytes[0] = DLEEncoding.STX;
			
			int j = 1;
			for(int i = 0; i < bytes.Length; i++) {
				byte b = bytes[i];
				if(DLEEncoding.IsControlChar(bytes[i])) {
					//insert dle
					encodedBytes[j++] = DLEEncoding.DLE;
					//escape char
					b |= 0x80;
				}
				encodedBytes[j++] = b;
			}
			
			return encodedBytes;
		}
	}
}
