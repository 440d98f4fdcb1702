/*
 * Holds the frame-start and escape byte values that both DLE directions share.
 */
namespace Ixsalia.Communication {
	internal class DLEEncoding {
		public const byte STX = 0x02;
		public const byte DLE = 0x10;
		
		public static bool IsControlChar(byte b) {
			return b == DLE || b == STX;
		}
	}
}
