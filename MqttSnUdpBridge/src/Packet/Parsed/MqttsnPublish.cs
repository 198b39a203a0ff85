/*
 * Holds a publish message: a flags byte, a 16-bit topic id, a 16-bit message id, and a payload
 * taking every remaining byte. Decode also looks the id up in the shared topic table and adds it
 * to the trace text.
 */
using MqttSnUdpBridge.Utilities;
using System;
using System.Linq;

namespace MqttSnUdpBridge.Packet.Parsed
{
	/* ---------------------------------------------------------------- */

	sealed class MqttsnPublish : MqttsnParsedMsg
	{
		public MqttsnFlags Flags;
		public int TopicIdInPacket;
		public MqttsnTopicId TopicIdDecoded;
		public MqttsnStringByteConverter Data;
		public int MsgId;

		/// <summary>constructor. If null passed, start empty.</summary>
		public MqttsnPublish(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Publish)
		{
			this.Flags = new MqttsnFlags();
			this.TopicIdInPacket = 0;
			this.TopicIdDecoded = null;
			this.MsgId = 0;
			this.Data = new MqttsnStringByteConverter();
			if (raw != null)
				this.Decode(raw);
		}

		/// <summary>Decode from packet. Check decodeok/fail. Rethrow exceptions, if we get data errors. </summary>
		public override void Decode(MqttsnRawPacket raw)
		{
			this.DecodeStart(raw);
			this.Flags.ByteValue = this.Rd8();
			this.TopicIdInPacket = this.Rd16();
			this.TopicIdDecoded = null;
			this.MsgId = this.Rd16();
			// RdString consumes all remaining bytes, so the payload must be read last; it becomes
			// an ASCII string only if every byte is printable (32 to 126), and raw bytes
			// otherwise.
			this.Data = RdString();
			this.DecodeEnd();
			if (this.DecodeOk)
			{
				this.DecodedText += this.Flags.ToString();
				this.DecodedText_AddMsgId(this.MsgId);
				// don't validate the id here, set only if correct
				this.TopicIdDecoded = StaticTopicTable.TopicTable.FindById(this.TopicIdInPacket);
				// The topic name is appended only when the table lookup returned an object;
				// otherwise only the hex id appears.
				this.DecodedText_AddTopicId(this.TopicIdInPacket, this.TopicIdDecoded);
			}
		}               // decode

		public void Encode()
		{
			var slen = this.Data.Length;
			// Length + type, then flags (1), topic id (2) and msg id (2), plus the payload: a
			// 10-byte payload gives 17. Above 255, EncodeStart adds 2 for the long prefix, so a
			// 250-byte payload becomes 259 bytes.
			EncodeStart(2 + 1+2+2 + slen);
			this.Flags.Encode(this);
			this.Wr16(this.TopicIdInPacket);
			this.Wr16(this.MsgId);
			this.Data.Encode(this);
			EncodeEnd();
		}
	}
}
