using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet
{
    /// <summary>A Decoded MQTT-SN packet or a packet we decided to communicate with. A base class for the specific packets, and
    /// also usable for unknown packets.
    /// </summary>
    ///

    public class MqttsnRawPacket : LogHelper, IDisposable
    {
        /// <summary>A receive or transmit data buffer. Resized when needed.
        /// Allocated in constructor. We use "length/type" notation at the message beginning.
        /// </summary>
        public string DirectionFrom;
        public string DirectionTo;
        public string DecodedText;
        public bool DecodeOk;
        public bool DecodeFail;
        public readonly int ShortTimeout = 500;
        public readonly int LongTimeout = 5000;
        public MqttsnMsgType MsgType;
        public byte[] DataBytes;
        public uint LastTxRxTimeStamp;


        public int RdWrCursor;

        /// <summary>
        /// Upper bound for a whole message, including its length prefix. PacketLength rejects any
        /// declared length above this.
        /// </summary>
        public static readonly int MaxRxTx = 1088;

        // Get the number of valid bytes in the buffer.
        public int BytesPresent
        {
            // This counts every byte held, length prefix included, not just the body.
            get { return DataBytes == null ? 0 : DataBytes.Length; }
        }

        /// <summary>Give 'SafeText' type, returns something even for unknown type values.</summary>


        public string SafeTypeName
        {
            get
            {
                string r;
                try
                {
                    r = MsgType.ToString();
                }
                catch (Exception)
                {
                    r = string.Format("UNKNOWN(0x{0:02x})", (int)MsgType);
                }
                return r;
            }
        }

        /// <summary>Title text used for display, logging, tracing.</summary>
        public string Title
        {
            get
            {
                // The direction text is null until DecodeStart copies it from a received packet.
                // In that case the title begins with just "->".
                var r =
                    DirectionFrom + "->" +
                    DirectionTo + " " +
                     SafeTypeName + " " +
                  DecodedText;
                return r;
            }
        }

        /* ---------------------------------------------------------------------------------------- */

        /// <summary>Base constructor, we always know the two IP addresses.
        /// We get a receive 'packet' by default, and can set the type to something else as we go.
        /// </summary>
        public MqttsnRawPacket(string from, string to)
        {
            this.DecodedText = "";
            this.DirectionFrom = from;
            this.DirectionTo = to;
            // incase we don't correctly decode
            this.MsgType = MqttsnMsgType.Unknown;
            // we maintain the length PREPENDED to the packet in the buffer.
            // This allows us to avoid the 'give the buffer to PDF, then resize it',
            // because we typically arrive one send/receive at a time.
            this.DataBytes = new byte[MaxRxTx];
            // This seeds the partial-receive timer. RxMoreBytes refreshes it on every chunk.
            this.LastTxRxTimeStamp = (uint)Environment.TickCount;

            Clear();
        }


        /// <summary>Clears the packet if a partial receive has timed out.</summary>
        public void TimeoutCheck()
        {
            // idle state
            if (this.DataBytes.Length == 0)
                return;
            // The subtraction is done in uint and then cast. For example, last = 4294967290 and ts
            // = 4 gives delta 10 even after TickCount has wrapped.
            var ts = (uint)Environment.TickCount;
            // twos complement math = legal, and lets us cope with wrapped tickcounts.
            var delta = (int)(ts - this.LastTxRxTimeStamp);
            // short, still okay.
            if (delta < ShortTimeout)
                return;
            // timeout, log cancel and clear packet.
            this.HexDump(LogLevel.Error, "TIMEOUT: " + this.Title);
            // The partial message is discarded, so the next bytes are treated as the start of a
            // new message.
            Clear();
        }

        /// <summary>Get the appropriate timeout for our *CURRENT* state, assuming we are in an rx state..</summary>
        public int GetTimeout()
        {
            // The long wait applies when idle (nothing buffered). The short wait applies to
            // finishing a message already begun.
            if (this.DataBytes.Length == 0)
                return this.LongTimeout;
            else
                return this.ShortTimeout;
        }


        /// <summary>Clear to idle state.</summary>
        public void Clear()
        {
            this.DecodeFail = false;
            this.DecodeOk = false;
            // move cursor to the start of the buffer
            this.RdWrCursor = 0;
            // An empty buffer is the idle marker that TimeoutCheck, GetTimeout and RxNeedCount
            // test for.
            this.DataBytes = new byte[0];
        }


        /// <summary>Skip rd a count of bytes.</summary>
        public void RdSkip(int n)
        {
            // The cursor is advanced before the check, so after a throw it points past the end.
            this.RdWrCursor += n;
            if (this.RdWrCursor > this.DataBytes.Length)
            {
                this.DecodeFail = true;
                throw new IndexOutOfRangeException();
            }
        }


        /// <summary>
        /// Utility: Get the packet length, assuming we've got the high part
        /// </summary>
        public int PacketLength
        {
            get
            {
                if (this.DataBytes.Length < 1)
                {
                    HexDump(LogLevel.Error, "short-packet-error");
                    this.DecodeFail = true;
                    return -1;
                }
                int r;
                // The first byte is the total message length, and that count includes the length
                // byte itself.
                r = this.DataBytes[0];
                // prefix: 0
                if (r == 0)
                {
                    HexDump(LogLevel.Error, "NULL packet length-illegal");
                    this.DecodeFail = true;
                    return -1;
                }
                // prefix 1, multibyte
                if (r == 1)
                {
                    if (this.DataBytes.Length < 3)
                    {
                        HexDump(LogLevel.Error, "Requre 3 bytes for length");
                        this.DecodeFail = true;
                        return -1;
                    }
                    r = (this.DataBytes[1] & 0xff) * 256;
                    r += (this.DataBytes[2] & 0xff);
                }
                if (r > MaxRxTx)
                {
                    HexDump(LogLevel.Error, string.Format("invalid length: {0}", r));
                    this.DecodeFail = true;
                    return -1;
                }
                return r;
            }
        }

        /// <summary>reset rd/wr cursor to start of data, after the length.</summary>
        public void ParseReset()
        {
            // At least a length byte and a type byte must be present before parsing can start.
            if (this.DataBytes.Length < 2)
                throw new InvalidOperationException();
            if (this.DataBytes[0] == 1)
                this.RdWrCursor = 3;    // longer begin
            else
                this.RdWrCursor = 1;    // shorter begin
        }

        /// <summary>
        /// Partial Doecode: Read on 8 bit type
        /// </summary> 
        public MqttsnMsgType ReadPacketType()
        {
            // This positions the cursor just past the length prefix, so the next byte read is the
            // type.
            this.ParseReset();
            return (MqttsnMsgType)this.Rd8();
        }

        /// <summary>Return the number of additional bytes required. Will be small or above rx max.,
        /// or maybe -1 for 'bad header'.
        /// </summary>
        /// 

        public int RxNeedCount
        {
            get
            {
                // special case no data
                if (this.DataBytes.Length == 0)
                {
                    // Two bytes are the minimum to learn anything: a short length byte plus the
                    // type.
                    return 2;  // smallest data length w/ type.
                }
                int n = DataBytes[0];
                if (n == 1)
                {
                    // 3 byte header. 
                    n = 3 - DataBytes.Length;
                    if (n > 0)
                        return n;   /// don't return until 3 bytes present by rx.
                }
                // now figure packet len
                var pktlen = PacketLength;
                if (pktlen < 0)
                    return -1;
                // This is the remaining count to a full message; zero means complete.
                n = pktlen - DataBytes.Length;
                Debug.Assert(n >= 0);
                return n;
            }
        }


        /// <summary>Nothing to free.</summary>
        public void Dispose()
        {
        }

        /// <summary>REads a one-byte value. Does not wrap.
        /// </summary>
        public int Rd8()
        {
            // The cursor is incremented first, so a failed read leaves it one past the end.
            this.RdWrCursor++;
            if (this.RdWrCursor > DataBytes.Length)
            {
                throw new MqttsnRdError();
            }
            return DataBytes[this.RdWrCursor - 1] & 0xff;
        }

        /// <summary>Writes a one-byte value.</summary>
        public void Wr8(int value)
        {
            this.RdWrCursor++;
            if (this.RdWrCursor > DataBytes.Length)
                throw new MqttsnWrError();
            DataBytes[this.RdWrCursor - 1] = (Byte)value;
        }


        public int Rd16()
        {
            // Values are big-endian. For example, bytes 12 34 give 0x1234.
            int value = Rd8(); // high
            int low = Rd8();   // low
            value = value << 8;
            value = value | low;
            return value;
        }

        public void Wr16(int value)
        {
            Wr8(value >> 8);   // Hi
            Wr8(value);        // Lo
        }


        public UInt32 Rd32()
        {
            // These are two big-endian halves. For example, 00 01 00 02 gives 0x00010002.
            UInt32 high = (UInt32)Rd16();
            UInt32 low = (UInt32)Rd16();
            high = high << 16;
            high = high | low;
            return high;
        }

        /// <summary>Write 32-bit value, big endian.</summary>
        public void Wr32(UInt32 value)
        {
            UInt32 high = value >> 16;  // high 16 bit
            Wr16((int)high);        // rest by uint16
            Wr16((int)value);       // only low 16 bit used
        }

        public UInt64 Rd64()
        {
            // The high 32 bits are read first, matching Wr64.
            UInt64 p = Rd32();
            UInt64 q = Rd32();
            p = p << 32;
            p |= q;
            return p;
        }

        public void Wr64(UInt64 value)
        {
            UInt64 high = value >> 32;
            Wr32((UInt32)high);
            Wr32((UInt32)value);
        }

        public void WrString(string s)
        {
            // With ASCII encoding, any character outside 0–127 is written as '?'.
            var BYTES = Encoding.ASCII.GetBytes(s);
            WrBytes(BYTES, 0, BYTES.Length);
        }

        /// <summary>write multiple bytes to message.</summary>
        public void WrBytes(byte[] src, int startIndex, int count)
        {
            while (count > 0)
            {
                Wr8(src[startIndex]);
                startIndex++;
                count--;
            }
        }

        ///
        /// <summary>do a consolidating receive.
        /// Receive more bytes with a count that is within boundary, or you'll throw
        /// </summary>
        public void RxMoreBytes(byte[] src)
        {
            // This appends to what is already held, so calls must arrive in wire order.
            var newarray = new byte[DataBytes.Length + src.Length];
            // existing data first, then appended.
            DataBytes.CopyTo(newarray, 0);
            src.CopyTo(newarray, DataBytes.Length);
            this.DataBytes = newarray;
            this.LastTxRxTimeStamp = (uint)System.Environment.TickCount;
        }

        public void RdBuf(byte[] dst, int startIndex, int count)
        {
            while (count > 0)
            {
                dst[startIndex] = (Byte)Rd8();
                startIndex++;
                count--;
            }
        }

        public int RdGetRemainingLength()
        {
            return this.DataBytes.Length - this.RdWrCursor;
        }

        /// <summary>Rd by taking remaining by default.</summary>
        public byte[] RdByteArray(int expectedLen = -1)
        {

            // A negative length means "the rest of the message".
            if (expectedLen < 0)
                expectedLen = RdGetRemainingLength();
            var returnBytes = new byte[expectedLen];
            this.RdBuf(returnBytes, 0, expectedLen);
            return returnBytes;
        }

        public MqttsnStringByteConverter RdString(int expectedLength = -1)
        {
            // detect all printable.
            var isprintable = true;

            // Default: the string runs to the end of the message, so it must be the last field.
            if (expectedLength < 0)
            {
                expectedLength = RdGetRemainingLength();
            }
            var tempbuf = new byte[expectedLength];
            var i = 0;
            while (i < expectedLength)
            {
                var b = this.Rd8();
                tempbuf[i] = (byte)b;
                // Any byte outside 32–126 makes the result hold raw bytes instead of text.
                if (b < 32 || b > 126)
                    isprintable = false;
                i++;
            }
            MqttsnStringByteConverter v;
            if (isprintable)
            {
                var s = Encoding.ASCII.GetString(tempbuf);
                v = new MqttsnStringByteConverter(s);
            }
            else
            {
                v = new MqttsnStringByteConverter(tempbuf);
            }
            return v;
        }

        public void HexDump(LogLevel level, string title)
        {
            LogHexDump(level, this.Title + " " + title, this.DataBytes);
        }
        public void HexDump(LogLevel level)
        {
            LogHexDump(level, this.Title, this.DataBytes);
        }

    }   // MqttsnRawPacket

    public class MqttsnRdError : Exception
    {
        public MqttsnRdError() { }
    }

    public class MqttsnWrError : Exception
    {
        public MqttsnWrError() { }
    }

    public class MqttsnEncodeError : Exception
    {
        public MqttsnEncodeError() { }
    }

    public class MqttsnDecodeError : Exception
    {
        public MqttsnDecodeError() { }
    }
}
