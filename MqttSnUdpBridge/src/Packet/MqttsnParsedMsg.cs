using MqttSnUdpBridge.Packet.Parsed;
using System;
using System.Linq;

namespace MqttSnUdpBridge.Packet
{
    /// <summary>Entities derived from base mesages of various types.
    /// This is the master base class. Each message type has a MqttsnXXX class in 'message_body'
    /// that subclasses this class.
    /// </summary>
    public class MqttsnParsedMsg : MqttsnRawPacket
    {
        public bool EncodeOk;

        /// <summary>
        /// The base gets null directions here; DecodeStart fills them from the received packet.
        /// </summary>
        public MqttsnParsedMsg(MqttsnRawPacket pkt, MqttsnMsgType t) : base(null,null)
        {
            this.DecodedText = "";
            this.EncodeOk = false;
            this.DecodeOk = false;
            this.DecodeFail = false;
            this.RdWrCursor = 0;
            this.MsgType = t;
            if (pkt != null)
            {
                this.Decode(pkt);
            }
        }

        /// <summary>decoded text helper: append return code if needed.</summary>
        public void DecodedText_AddReturnCode(int code)
        {
            this.DecodedText += " rc(" + code + ")";
        }
        /// <summary>decoded text helper: append message id if needed (2 bytes)</summary>
        public void DecodedText_AddMsgId(int msgid)
        {
            this.DecodedText += " msgid(0x" + msgid.ToString("x4") + ")";
        }
        // decoded text helper: append message topic. expand if present (can be speculative only here),
        // or expand from server tables as needed.
        public void DecodedText_AddTopicId(int inPacket, MqttsnTopicId p)
        {
            this.DecodedText += " topic(0x" + inPacket.ToString("x4") + ")";
            if (p != null)
            {
                this.DecodedText += " " + p.Name;
            }
        }


        /// <summary>Parse to concrete.</summary>
        public virtual void Decode(MqttsnRawPacket pkt)
        {
            // The generic decode accepts any body by consuming it whole, so DecodeEnd's length
            // check passes.
            this.DecodeStart(pkt);
            int n = this.RdGetRemainingLength();
            this.RdSkip(n);
            this.DecodeEnd();
        }


        /// <summary>Setup for consolidating rx into a fixed buffer. Do prologue checks.</summary>
        public void DecodeStart(MqttsnRawPacket pkt)
        {
            // Directions are copied before decoding so that Title and log text show them even on
            // failure.
            this.DirectionFrom = pkt.DirectionFrom;
            this.DirectionTo = pkt.DirectionTo;

            // master rx. Since we just came from the packet-decoder, we don't
            // have to check for validity. Just consolidate 
            RxMoreBytes(pkt.DataBytes);
            // now process the type, which is a special case because
            // we modified the length to be more visible.
            // at this point we don't check a short pkt.
            if (DataBytes.Length == 0)
            {
                DecodeFail = true;
            } else if (DataBytes[0] == 0)
            {
                DecodeFail = true;
            } else if (DataBytes[0] != 1)
            {
                // we now know the 2 bytes are valid.
                this.MsgType = (MqttsnMsgType)DataBytes[1];
                this.RdWrCursor = 2;
            }
            else
            {
                // 3byte header
                if (DataBytes.Length < 4)
                {
                    DecodeFail = true;
                } else
                {
                    // Long header: [1][hi][lo][type], so the body starts at index 4.
                    this.MsgType = (MqttsnMsgType)DataBytes[3];
                    this.RdWrCursor = 4;
                }
            }
        }               // decodestart


        /// <summary>Do the setup prologue writes.
        /// Expected length is the message length with a 1-byte length field, that field included.
        /// </summary>
        public void EncodeStart(int lengthValue)
        {
            this.EncodeOk = false;
            this.RdWrCursor = 0;
            System.Diagnostics.Debug.Assert(lengthValue >= 1);
            // Above 255 the 3-byte prefix is used, and the stored length counts its 3 bytes. For
            // example, 300 writes 01 01 2E.
            if (lengthValue > 255)
            {
                lengthValue += 2;
                this.DataBytes = new System.Byte[lengthValue];
                Wr8(1);
                Wr8(lengthValue >> 8);
                Wr8(lengthValue);
            }
            else
            {
                this.DataBytes = new System.Byte[lengthValue];
                this.Wr8(lengthValue);
            }
            // The type always follows the length prefix.
            Wr8((int)this.MsgType);
        }               // encodestart


        /// <summary>Do the epilog writes. This throws stuff as needed, if something didn't compute correctly.
        /// One we withdraw the throw, just do OK/FAIL
        /// </summary>
        public void EncodeEnd()
        {
            // Success requires that exactly the declared number of bytes was written, no more and
            // no less.
            if (this.RdWrCursor != this.DataBytes.Length) EncodeOk = false;
            else EncodeOk = true;

            if (!EncodeOk) throw new MqttsnEncodeError();
        }

        public void DecodeEnd()
        {
            // A body that was not fully consumed counts as a failure even if every read succeeded.
            if (DecodeFail || this.RdWrCursor != this.DataBytes.Length)
            {
                DecodeOk = false;
                DecodeFail = true;
            }
            else
            {
                DecodeOk = true;
                DecodeFail = false;
            }
            if (!DecodeOk) throw new MqttsnDecodeError();
        }               // decode end
    }           // message_body class

}
