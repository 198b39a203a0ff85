/*
 * Reads and writes an MQTT-SN SUBACK made of a flags byte, a 16-bit topic id, a 16-bit message id
 * and a return code byte, in that order. A successful decode builds DecodedText and looks the
 * topic id up in StaticTopicTable. Encode writes the fields back in the same order.
 */
using MqttSnUdpBridge.Utilities;
using System;

namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnSuback : MqttsnParsedMsg
    {
        public MqttsnFlags Flags;
        public int TopicIdInPacket;
        public MqttsnTopicId TopicIdDecoded;
        public int MsgId;
        public int ReturnCode;


        public MqttsnSuback(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Suback)
        {
            this.Flags = new MqttsnFlags();
            this.TopicIdInPacket = 0;
            this.TopicIdDecoded = null;
            this.MsgId = 0;
            this.ReturnCode = 0;
            if (raw == null)
                return;
            this.Decode(raw);
        }


        public override void Decode(MqttsnRawPacket pkt)
        {
            this.DecodeStart(pkt);
            this.Flags.ByteValue = this.Rd8();
            this.TopicIdInPacket = this.Rd16();
            // Cleared so that a failed decode never keeps a lookup from an earlier packet.
            this.TopicIdDecoded = null;
            this.MsgId = this.Rd16();
            this.ReturnCode = this.Rd8();
            this.DecodeEnd();
            if (!this.DecodeOk)
                return;
            this.DecodedText = this.Flags.ToString();
            this.DecodedText_AddMsgId(this.MsgId);
            this.DecodedText_AddReturnCode(this.ReturnCode);
            this.TopicIdDecoded = StaticTopicTable.TopicTable.FindById(this.TopicIdInPacket);
            this.DecodedText_AddTopicId(this.TopicIdInPacket, this.TopicIdDecoded);
        }


        public void Encode()
        {
            // 8 = 2 header + 1 flags + 2 topic id + 2 message id + 1 return code.
            this.EncodeStart(8);
            this.Flags.Encode(this);
            this.Wr16(this.TopicIdInPacket);
            this.Wr16(this.MsgId);
            this.Wr8(this.ReturnCode);
            this.EncodeEnd();
        }
    }
}
