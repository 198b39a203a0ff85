using MqttSnUdpBridge.Utilities;
using System.Linq;

namespace MqttSnUdpBridge.Packet.Parsed
{
	/* ---------------------------------------------------------------- */
	/* BODY */

	sealed class MqttsnPingreq : MqttsnParsedMsg
	{
		/// <summary>Ping request with an optional client id.
		/// </summary>
		public MqttsnStringByteConverter ClientId;



		/// <summary>constructor. If null passed, start empty.</summary>
		public MqttsnPingreq(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Pingreq)
		{
			this.ClientId = new MqttsnStringByteConverter();
			if (raw != null)
				this.Decode(raw);
		}

		/// <summary>Decode from packet. Check decodeok/fail. Rethrow exceptions, if we get data errors. </summary>
		public override void Decode(MqttsnRawPacket pkt)
		{
			this.DecodeStart(pkt);
			// If nothing follows the type, the client id is simply empty.
			this.ClientId = this.RdString();
			this.DecodeEnd();
		}               // decode

		public void Encode()
		{
			// 2 covers the length and type bytes, plus the client id bytes.
			int slen = 2 + this.ClientId.Length;
			this.EncodeStart(slen);
			this.ClientId.Encode(this);
			this.EncodeEnd();
		}
	}       // message_pingreq
}
