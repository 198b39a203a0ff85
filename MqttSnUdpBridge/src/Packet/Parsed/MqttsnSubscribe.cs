/*
 * Reads and writes an MQTT-SN SUBSCRIBE: a flags byte, a 16-bit message id, and then either a
 * 2-byte predefined topic id or a topic name, chosen by the flags' topic id type. After a
 * successful decode, DecodedText holds the flags and the message id, plus the looked-up topic for
 * a predefined id or the name otherwise. Before Encode, Flags, MsgId and the matching topic field
 * must be set.
 */
using System;
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnSubscribe : MqttsnParsedMsg
    {
        public MqttsnFlags Flags;
        public int MsgId;
        public int TopicIdInPacket; // predefined topics have a numeric Id (otherwise 0)
        public MqttsnTopicId TopicIdDecoded;
        public MqttsnStringByteConverter TopicName; // non-predefined topics have a name (otherwise empty)


        public MqttsnSubscribe(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Subscribe)
        {
            this.Flags = new MqttsnFlags();
            this.MsgId = 0;
            this.TopicIdInPacket = 0;
            this.TopicIdDecoded = new MqttsnTopicId();
            this.TopicName = new MqttsnStringByteConverter();
            if (raw == null)
                return;
            this.Decode(raw);
        }


        public override void Decode(MqttsnRawPacket pkt)
        {
            this.DecodeStart(pkt);
            this.Flags.ByteValue = this.Rd8();
            this.MsgId = this.Rd16();
            // In MQTT-SN the topic name has no length field of its own and fills the rest of the
            // message.
            if (this.Flags.TopicIdType == MqttsnFlagTopicIdType.Predefined)
            {
                this.TopicIdInPacket = this.Rd16();
                // Reset so that a name from an earlier decode of this object is not kept.
                this.TopicName = new MqttsnStringByteConverter();
            }
            else
            {
                this.TopicIdInPacket = 0;
                this.TopicName = this.RdString(-1);
            }
            this.DecodeEnd();
            if (!this.DecodeOk)
                return;
            this.DecodedText = this.Flags.ToString();
            this.DecodedText_AddMsgId(this.MsgId);
            if (this.Flags.TopicIdType == MqttsnFlagTopicIdType.Predefined)
            {
                // Only predefined ids are looked up; for a topic name, TopicIdDecoded keeps its
                // previous value.
                this.TopicIdDecoded = StaticTopicTable.TopicTable.FindById(this.TopicIdInPacket);
                this.DecodedText_AddTopicId(this.TopicIdInPacket, this.TopicIdDecoded);
            }
            else
                this.DecodedText = this.DecodedText + " text:" + this.TopicName.AsStringSafe;
        }


        // optional: use this to create a subscribe packet from an empty one
        public void Encode()
        {
            int var_byte_length;
            if (this.Flags.TopicIdType == MqttsnFlagTopicIdType.Predefined)
            {
                var_byte_length = 2;
            }
            else
            {
                var_byte_length = TopicName.Length;
            }

            // Fixed part is 5 bytes with a 2-byte header, 1 flags and 2 message id; a predefined
            // topic gives 5 + 2 = 7, a 5-byte name gives 10.
            EncodeStart(var_byte_length + 5);

            this.Flags.Encode(this);
            this.Wr16(this.MsgId);
            // The body is written in the order Decode reads it: flags, message id, then the id or
            // the name.
            if (this.Flags.TopicIdType == MqttsnFlagTopicIdType.Predefined)
            {
                this.Wr16(this.TopicIdInPacket);
            }
            else
            {
                this.TopicName.Encode(this);
            }
            this.EncodeEnd();
        }
    }
}
