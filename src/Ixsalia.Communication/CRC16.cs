/*
 * Computes a 16-bit CRC bit by bit with polynomial 0x8005 and start value 0xFFFF. Calls chain, and
 * an instance keeps its running value until Reset.
 */
namespace Ixsalia.Communication {
	public class CRC16 {
		//would be x^16 , but this bit is not needed
		public const ushort POLYNOM = 0x8005;	// = x^15 + x^2 + 1
		public const ushort INIT	= 0xFFFF;	// = x^16-1

		private ushort checksum;
		public ushort Checksum {
			get {
				return checksum;
			}
		}
		
		public CRC16() {
			Reset();
		}
		
		public CRC16 Reset() {
			checksum = INIT;
			return this;
		}
		
		public CRC16 Process(byte b) {
			bool overflow;
		    for (int i = 0; i < 8; i++) {
				// The top bit is saved first because the ushort shift drops it. For example, from
				// 0xFFFF with a 1 bit shifted in, the shift gives 0xFFFF and the XOR with 0x8005
				// gives 0x7FFA.
				overflow = (checksum & 0x8000) != 0;
				checksum <<= 1;
				
				if((b & 0x80) == 0x80) {
					checksum |= 0x0001;
				}
				b <<= 1;
				
				if (overflow) {
					checksum ^= POLYNOM;
				}
		    }
			return this;
		}
		
		public CRC16 Process(byte[] bytes) {
			foreach(var b in bytes) {
				Process(b);
			}
			return this;
		}
		
		public static ushort GetChecksum(byte[] bytes) {
			CRC16 crc = new CRC16();
			return crc.Process(bytes).Checksum;
		}
	}
}
