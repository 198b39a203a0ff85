using MqttSnUdpBridge.Utilities;
using System.Linq;

namespace MqttSnUdpBridge.Packet.Parsed
{
	/* ---------------------------------------------------------------- */

	public sealed class MqttsnRegister : MqttsnParsedMsg
	{
		public int TopicIdInPacket;
		public MqttsnTopicId TopicIdDecoded;
		public int MsgId;
		public MqttsnStringByteConverter TopicName;

        /// <summary>constructor. If null passed, start empty.</summary>

        public MqttsnRegister(MqttsnRawPacket pkt) : base(null, MqttsnMsgType.Register)
		{
			this.TopicIdInPacket = 0;
			this.TopicIdDecoded = null;
			this.MsgId = 0;
			this.TopicName = new MqttsnStringByteConverter();
			if (pkt != null)
				this.Decode(pkt);
		}

		/// <summary>Decode from packet. Check decodeok/fail. Rethrow exceptions, if we get data errors. </summary>
		public override void Decode(MqttsnRawPacket pkt)
		{
			this.DecodeStart(pkt);
			this.TopicIdInPacket = this.Rd16();
			this.TopicIdDecoded = null;
			this.MsgId = this.Rd16();
			// The topic name takes the remaining bytes, so it must be read last.
			this.TopicName = this.RdString();
			this.DecodeEnd();

			// Stage table modifcations. Committed on lower-level receive send.
			if (!this.DecodeOk) return;
			StaticTopicTable.TopicTable.Step_REGISTER(this);
			this.DecodedText_AddMsgId(this.MsgId);
			this.DecodedText_AddTopicId(this.TopicIdInPacket, this.TopicIdDecoded);
		}               // decode

		public void Encode()
		{
			var slen = this.TopicName.Length;
			// 6 = length + type + topic id (2) + msgid (2), plus the name bytes.
			this.EncodeStart(6 + slen);
			this.Wr16(this.TopicIdInPacket);
			this.Wr16(this.MsgId);
			this.TopicName.Encode(this);
			this.EncodeEnd();
		}
	}       // message_register
}
