/*
 * Reads and writes an MQTT-SN UNSUBSCRIBE: a flags byte, a 16-bit message id, and then a 2-byte
 * predefined topic id or a topic name that fills the rest, chosen by the flags' topic id type. A
 * successful decode appends the flags and either the looked-up topic or the name to DecodedText.
 */
using System;
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnUnsubscribe : MqttsnParsedMsg
    {
        public MqttsnFlags Flags;
        public int MsgId;
        public int TopicIdInPacket;
        public MqttsnTopicId TopicIdDecoded;
        public MqttsnStringByteConverter TopicName;

        public MqttsnUnsubscribe(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Unsubscribe)
        {
            this.Flags = new MqttsnFlags();
            this.MsgId = 0;
            this.TopicIdInPacket = 0;
            this.TopicIdDecoded = null;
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
            this.TopicIdInPacket = 0;
            this.TopicIdDecoded = null;
            // Set to null before the branch, so TopicName is null after a predefined decode; read
            // it only when the type is not predefined.
            this.TopicName = null;
            if (this.Flags.TopicIdType == MqttsnFlagTopicIdType.Predefined)
                this.TopicIdInPacket = this.Rd16();
            else
                this.TopicName = this.RdString(-1);
            this.DecodeEnd();
            if (!this.DecodeOk)
                return;
            // Appended with +=, so this text follows whatever DecodedText already held.
            this.DecodedText += this.Flags.ToString();
            if (this.Flags.TopicIdType == MqttsnFlagTopicIdType.Predefined)
            {
                this.TopicIdDecoded = StaticTopicTable.TopicTable.FindById(this.TopicIdInPacket);
                this.DecodedText_AddTopicId(this.TopicIdInPacket, this.TopicIdDecoded);
            }
            else
                this.DecodedText = this.DecodedText + "text: " + this.TopicName.AsStringSafe;
        }

        // optional: use this to create an unsubscribe packet from an empty one
        public void Encode()
        {
            // Length works as in Subscribe: 5 fixed bytes plus 2 for a predefined id or the name's
            // length.
            int var_byte_length = (Flags.TopicIdType == MqttsnFlagTopicIdType.Predefined) ? 2 : TopicName.Length;
            EncodeStart(var_byte_length + 5);
            Flags.Encode(this);
            Wr16(MsgId);
            // Written in the order Decode reads. TopicName is used only for non-predefined types,
            // so a null name does not matter for a predefined id.
            if (Flags.TopicIdType == MqttsnFlagTopicIdType.Predefined)
            {
                Wr16(TopicIdInPacket);
            }
            else
            {
                TopicName.Encode(this);
            }
            EncodeEnd();
        }
    }
}
