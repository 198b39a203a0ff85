using MqttSnUdpBridge.Utilities;
using System.Linq;

namespace MqttSnUdpBridge.Packet.Parsed
{
	/* ---------------------------------------------------------------- */

	sealed class MqttsnPubrel : MqttsnParsedMsg
	{
		public int MsgId;

		/// <summary>constructor. If null passed, start empty.</summary>
		public MqttsnPubrel(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Pubrel)
		{
			this.MsgId = 0;
			if (raw != null)
				this.Decode(raw);
		}

		/// <summary>Decode from packet. Check decodeok/fail. Rethrow exceptions, if we get data errors. </summary>
		public override void Decode(MqttsnRawPacket pkt)
		{
			this.DecodeStart(pkt);
			// The body must be exactly one 16-bit message id.
			this.MsgId = this.Rd16();
			this.DecodeEnd();
			if (this.DecodeOk)
			{
				this.DecodedText_AddMsgId(this.MsgId);
			}
		}               // decode

		public void Encode()
		{
			// 4 = length + type + msgid (2).
			this.EncodeStart(4);
			this.Wr16(this.MsgId);
			this.EncodeEnd();
		}
	}       // message_pubrel
}
