/*
 * Holds a register acknowledgement made of a topic id, message id and return code. On a good
 * decode it hands itself to the shared topic table and then resolves the topic id for the trace
 * text.
 */
using MqttSnUdpBridge.Utilities;
using System.Linq;

namespace MqttSnUdpBridge.Packet.Parsed
{
	/* ---------------------------------------------------------------- */

	public sealed class MqttsnRegack : MqttsnParsedMsg
	{
		public int TopicIdInPacket;
		public MqttsnTopicId TopicIdDecoded;
		public int MsgId;
		public int ReturnCode;

		/// <summary>constructor. If null passed, start empty.</summary>
		public MqttsnRegack(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Regack)
		{
			this.TopicIdInPacket = 0;
			this.TopicIdDecoded = null;
			this.MsgId = 0;
			this.ReturnCode = 0;
			if (raw != null)
				this.Decode(raw);
		}

		/// <summary>Decode from packet. Check decodeok/fail. Rethrow exceptions, if we get data errors. </summary>
		public override void Decode(MqttsnRawPacket raw)
		{
			this.DecodeStart(raw);
			this.TopicIdInPacket = this.Rd16();
			this.TopicIdDecoded = null;
			this.MsgId = this.Rd16();
			this.ReturnCode = this.Rd8();
			// DecodeEnd throws on any length mismatch, so the table steps below run only for a
			// body of exactly 5 bytes.
			this.DecodeEnd();
			if (DecodeOk)
			{
				// try to find this topic in the table.
				StaticTopicTable.TopicTable.StepRegisterAck(this);
				// This lookup runs after StepRegisterAck has been given this ack. An id of 0 skips
				// it and leaves TopicIdDecoded null.
				if (this.TopicIdInPacket > 0)
				{
					this.TopicIdDecoded = StaticTopicTable.TopicTable.FindById(this.TopicIdInPacket);
				}
				this.DecodedText_AddMsgId(this.MsgId);
				this.DecodedText_AddReturnCode(this.ReturnCode);
				this.DecodedText_AddTopicId(this.TopicIdInPacket, this.TopicIdDecoded);
			}
		}               // decode

		public void Encode()
		{
			// 7 = length + type + topic id (2) + msg id (2) + return code (1).
			this.EncodeStart(7);
			this.Wr16(this.TopicIdInPacket);
			this.Wr16(this.MsgId);
			this.Wr8(this.ReturnCode);
			this.EncodeEnd();
		}
	}       // message_register_ack
}
