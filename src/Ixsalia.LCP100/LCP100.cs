/*
 * Drives a device over a stream by sending framed requests and reading one framed reply for each.
 * The constructor wraps the same stream in a DataFrameReader and a DataFrameWriter. Each request's
 * first byte selects the command, and any operands follow it. Most commands go through
 * WriteBuffer, which reports success only when the reply begins with ACK. GetVersion throws on
 * failure, and LoadPage returns the raw reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixsalia.Communication;

namespace Ixsalia.LCP100
{
    public class LCP100
    {
        /// <summary>
        /// WriteBuffer compares only the first reply byte with ACK, so a NAK or any other byte
        /// reads as failure.
        /// </summary>
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;

        public Stream BaseStream { get { return baseStream; } }

        private DataFrameReader reader;
        private DataFrameWriter writer;
        private Stream baseStream;
        
        public LCP100(Stream baseStream)
        {
            this.baseStream = baseStream;
            reader = new DataFrameReader(baseStream);
            writer = new DataFrameWriter(baseStream);
        }

        public Version GetVersion()
        {
            Version version;
            try
            {
                // The reply's first two bytes become Major and Minor; a reply shorter than two
                // bytes throws inside the try.
                writer.Write(new byte[] { (byte)('v') });
                var buffer = reader.Read();
                version.Major = buffer[0];
                version.Minor = buffer[1];
            }
            catch (Exception)
            {
                version.Major = 0;
                version.Minor = 0;

                // Every failure, including a short reply, reaches the caller as a plain Exception
                // that does not carry the original one.
                throw new Exception();
            }

            return version;
        }

        public bool ClearDisplay()
        {
            byte[] buffer = { 0x65 };

            return WriteBuffer(buffer);
        }

        public bool ShowTestImage()
        {
            byte[] buffer = { 0x74 };

            return WriteBuffer(buffer);
        }

        public bool SendCommand(byte command)
        {
            byte[] buffer = { 0x63, command };

            return WriteBuffer(buffer);
        }

        public bool SendData(byte data)
        {
            byte[] buffer = { 0x64, data };

            return WriteBuffer(buffer);
        }

        public bool SwitchBacklightOn()
        {
            byte[] buffer = { 0x7A, 0x01 };

            return WriteBuffer(buffer);
        }

        public bool SwitchBacklightOff()
        {
            byte[] buffer = { 0x7A, 0x00 };

            return WriteBuffer(buffer);
        }

        public bool SavePage(int index, byte[] page)
        {
            // This runs outside any try, so a null page throws instead of returning false.
            byte[] buffer = new byte[page.Length + 3];
            buffer[0] = (byte)'p';
            // The index is sent big-endian and only its low 16 bits are kept; for example, 300
            // (0x012C) becomes 0x01 0x2C.
            buffer[1] = (byte)((index & 0xff00) >> 8);
            buffer[2] = (byte)(index & 0x00ff);
            page.CopyTo(buffer, 3);

            return WriteBuffer(buffer);
        }

        public bool ShowPage(int pageNumber, int count)
        {
            byte[] buffer = new byte[5];
            buffer[0] = (byte)'s';
            buffer[1] = (byte)((pageNumber & 0xff00) >> 8);
            buffer[2] = (byte)(pageNumber & 0x00ff);
            // The count uses the same two-byte big-endian form as the page number.
            buffer[3] = (byte)((count & 0xff00) >> 8);
            buffer[4] = (byte)(count & 0x00ff);

            return WriteBuffer(buffer);
        }

        public byte[] LoadPage(int pageNumber, int count)
        {
            try
            {
                byte[] buffer = new byte[5];
                buffer[0] = (byte)'l';
                buffer[1] = (byte)((pageNumber & 0xff00) >> 8);
                buffer[2] = (byte)(pageNumber & 0x00ff);
                buffer[3] = (byte)((count & 0xff00) >> 8);
                buffer[4] = (byte)(count & 0x00ff);

                writer.Write(buffer);
                // A null reply and a failed exchange both give an empty array, so callers cannot
                // tell them apart from an empty page.
                return reader.Read() ?? new byte[0];
            }
            catch
            {
                return new byte[0];
            }
        }

        private bool WriteBuffer(byte[] buffer)
        {
            try
            {
                writer.Write(buffer);
                var data = reader.Read();

                // A null or empty reply throws here, and the catch turns that into false.
                return ACK == data[0];
            }
            catch (Exception)
            {
                return false;
            }
        }

        public struct Version
        {
            public byte Major;
            public byte Minor;
        }
    }
}
