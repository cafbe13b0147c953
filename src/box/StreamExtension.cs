/*
 * Stream extension methods for a length-prefixed binary format. Bools are one byte, 0 or 1. Ints
 * are four bytes in BitConverter order, which follows the machine's endianness. Strings and byte
 * arrays are an int length followed by the bytes, with strings in UTF-8. Each reader mirrors the
 * writer of the same type. Readers report failure through an err flag or a negative count, and
 * they catch and log ArgumentNullException and SocketException; writers do no error handling.
 */
using System.IO;
using System.Text;
using System.Net.Sockets;
using System;

namespace box
{
    public static class StreamExtension
    {
        /// <summary>
        /// err stays true, and false is returned, on end of stream, on a byte other than 0 or 1, or
        /// on a caught exception.
        /// </summary>
        public static bool ReadBool(this System.IO.Stream stream, out bool err) {
            bool b = false;

            err = true;
            try {
                int r = stream.ReadByte();
                if(r == -1) {
                    Log.Err("could not read byte");
                    return false;
                }
                else if(r == 0) {
                    b = false;
                    err = false;
                }
                else if(r == 1) {
                    b = true;
                    err = false;
                }
                else {
                    Log.Err("streamReceiveBool command got invalid result ("+r+")");
                }
            }
            catch(ArgumentNullException e) {
                Log.Err("ArgumentNullException: "+e);
                err = true;
            }
            catch(SocketException e)
            {
                Log.Err("SocketException: "+e);
                err = true;
            }

            return b;
        }

        /// <summary>
        /// Reads the int length, rejects negatives, then reads exactly that many bytes before
        /// decoding. The checked failures return an empty string with err true. Length 0 yields an
        /// empty string with err false.
        /// </summary>
        public static string ReadString(this System.IO.Stream stream, out bool err) {
            string output = string.Empty;
            err = true;

            try
            {
                // read size as int
                int intSize = ReadInt(stream, out err);
                if (err)
                {
                    Log.Err("streamReceiveString could not read string size");
                    return output;
                }

                if (intSize < 0)
                {
                    Log.Err("streamReceiveString got invalid string size (" + intSize + ")");
                    err = true;
                    return output;
                }

                // read data
                byte[] data;
                int readLength = ReadSizedBlock(stream, intSize, out data);
                if (readLength != intSize)
                {
                    Log.Err("streamReceiveString could not read all string bytes ("+readLength+"/"+intSize+")");
                    err = true;
                    return output;
                }
                err = false;

                output = System.Text.Encoding.UTF8.GetString(data);
            }
            catch (ArgumentNullException e)
            {
                Log.Err("ArgumentNullException: " + e);
            }
            catch (SocketException e)
            {
                Log.Err("SocketException: " + e);
            }

            return output;
        }

        /// <summary>
        /// Returns -1 with err true when fewer than four bytes arrive, so a -1 result is only a
        /// real value when err is false.
        /// </summary>
        public static int ReadInt(this System.IO.Stream stream, out bool err)
        {
            int receivedAnInt = -1;
            err = true;
            try
            {
                byte[] intAsBytes = new byte[4];
                int read = ReadWholeByteArray(stream, intAsBytes);
                if(read != 4)
                {
                    err = true;
                }
                else
                {
                    err = false;
                    receivedAnInt = System.BitConverter.ToInt32(intAsBytes, 0);
                }
            }
            catch (ArgumentNullException e)
            {
                Log.Err("ArgumentNullException: " + e);
            }
            catch (SocketException e)
            {
                Log.Err("SocketException: " + e);
            }

            return receivedAnInt;
        }

        /// <summary>
        /// Calls Stream.Read repeatedly until buf is full from offset to its end, because one Read
        /// may return fewer bytes. Returns that count, or -1 if the stream ends first or a caught
        /// exception occurs; a partial fill is reported as -1, not as its length. Offset equal to
        /// buf.Length returns 0.
        /// </summary>
        public static int ReadWholeByteArray(this System.IO.Stream stream, byte[] buf, int offset = 0)
        {
            int totalRead = 0;
            int read = 0;
            try
            {
                while (read < buf.Length - offset)
                {
                    int stepRead = stream.Read(buf, offset + read, buf.Length - offset - read);
                    if (stepRead <= 0)
                    {
                        Log.Err("readWholeByteArray could not receive all the data");
                        totalRead = -1;
                        break;
                    }
                    read += stepRead;
                    totalRead = read;
                }
            }
            catch (ArgumentNullException e)
            {
                Log.Err("ArgumentNullException: " + e);
                totalRead = -1;
            }
            catch (SocketException e)
            {
                Log.Err("SocketException: " + e);
                totalRead = -1;
            }

            return totalRead;
        }

        /// <summary>
        /// Same framing as ReadString without decoding. On failure err is true, and the result is
        /// null or a partly filled buffer.
        /// </summary>
        public static byte[] ReadByteArray(this System.IO.Stream stream, out bool err) {
            byte[] byteArray = null;
            err = false;

            try
            {
                int intSize = ReadInt(stream, out err);
                if (err)
                {
                    return byteArray;
                }

                if (intSize < 0)
                {
                    err = true;
                    return byteArray;
                }

                int readLength = ReadSizedBlock(stream, intSize, out byteArray);

                if (readLength != intSize)
                {
                    err = true;
                    return byteArray;
                }
            }
            catch (ArgumentNullException e)
            {
                Console.Error.WriteLine("ArgumentNullException: " + e);
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("SocketException: " + e);
            }

            return byteArray;
        }

        /// <summary>
        /// Caps the first allocation, so a large declared length is only allocated in full as data
        /// actually arrives.
        /// </summary>
        private const int InitialBlockSize = 64 * 1024;

        // reads a block of the given size, growing the buffer as data arrives
        private static int ReadSizedBlock(System.IO.Stream stream, int size, out byte[] data)
        {
            // Starts at min(size, 64 KiB), fills it, then doubles toward size. Example: size
            // 200000 grows 65536, 131072, 200000. Returns size on success, or a failed read's
            // negative result with data holding what was read.
            data = new byte[System.Math.Min(size, InitialBlockSize)];
            int filled = 0;
            while (true)
            {
                int read = ReadWholeByteArray(stream, data, filled);
                if (read < 0)
                    return read;
                filled += read;
                if (filled >= size)
                    return filled;
                // The long product keeps the doubling from overflowing int on large buffers.
                Array.Resize(ref data, (int)System.Math.Min((long)data.Length * 2, size));
            }
        }

        public static void WriteBool(this System.IO.Stream stream, bool b)
        {
            stream.WriteByte(b == true ? (byte)1 : (byte)0);
        }

        public static void WriteInt(this System.IO.Stream stream, int i)
        {
            byte[] intAsBytes = BitConverter.GetBytes(i);
            stream.Write(intAsBytes, 0, intAsBytes.Length);
        }

        /// <summary>
        /// The prefix is the UTF-8 byte count, not the character count, which is what ReadString
        /// expects.
        /// </summary>
        public static void WriteString(this System.IO.Stream stream, string s)
        {
            byte[] theString = Encoding.UTF8.GetBytes(s);
            stream.WriteInt(theString.Length);
            stream.Write(theString, 0, theString.Length); // write bytes
        }

        // writes length of array as int
        public static void WriteByteArray(this System.IO.Stream stream, byte[] buf, int offset = 0, int length = -1)
        {
            // A length of -1 means everything in buf after offset.
            if (length == -1) {
                length = buf.Length - offset;
            }
            stream.WriteInt(length);
            stream.Write(buf, offset, length);
        }
    }
}
