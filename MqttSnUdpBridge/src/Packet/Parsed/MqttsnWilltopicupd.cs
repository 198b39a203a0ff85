/*
 * Reads and writes an MQTT-SN WILLTOPICUPD, which is either empty, meaning delete the will, or a
 * flags byte followed by the will topic. IsDelete records which form was read and chooses which
 * form Encode writes.
 */
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
    sealed internal class MqttsnWilltopicupd : MqttsnParsedMsg
    {
        public bool IsDelete;
        public MqttsnFlags Flags;
        public MqttsnStringByteConverter WillTopic;


        public MqttsnWilltopicupd(MqttsnRawPacket raw)
          : base(null, MqttsnMsgType.Willtopicupd)
        {
            this.Flags = new MqttsnFlags();
            // True by default, so an object made without a packet encodes the empty 2-byte form.
            this.IsDelete = true;
            this.WillTopic = new MqttsnStringByteConverter();
            if (raw == null)
                return;
            this.Decode(raw);
        }


        public override void Decode(MqttsnRawPacket pkt)
        {
            this.DecodeStart(pkt);
            // No bytes after the header means the delete form; Flags and WillTopic then keep their
            // earlier values.
            if (this.RdGetRemainingLength() == 0)
            {
                this.IsDelete = true;
            }
            else
            {
                this.IsDelete = false;
                this.Flags.ByteValue = this.Rd8();
                this.WillTopic = this.RdString(-1);
            }
            this.DecodeEnd();
        }

        // optional: use this to create a willtopicupd packet from an empty one
        public void Encode()
        {
            if (IsDelete)
            {
                EncodeStart(2);
            }
            else
            {
                EncodeStart(3 + WillTopic.Length);
                Flags.Encode(this);
                WillTopic.Encode(this);
            }
            EncodeEnd();
        }
    }
}
