/*
 * Holds a connect acknowledgement whose only body field is a one-byte return code, readable from a
 * raw packet or writable as a 3-byte message.
 */
using MqttSnUdpBridge.Utilities;

namespace MqttSnUdpBridge.Packet.Parsed
{
	/* ---------------------------------------------------------------- */
	/* BODY */

	sealed class MqttsnConnAck : MqttsnParsedMsg
	{
		/// <summary>  CONNACK - connect ack
		/// </summary>

		public int ReturnCode;

		public MqttsnConnAck(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Connack)
		{
			this.ReturnCode = 0;
			if (raw != null) this.Decode(raw);
		}

		public override void Decode(MqttsnRawPacket pkt)
		{
			this.DecodeStart(pkt);
			this.ReturnCode = this.Rd8();
			this.DecodeEnd();
			if (DecodeOk) this.DecodedText_AddReturnCode(ReturnCode);
		}               // decode

		public void Encode()
		{
			// 3 = length + type + return code, and EncodeEnd throws MqttsnEncodeError unless the
			// writes fill those 3 bytes exactly.
			this.EncodeStart(3);
			this.Wr8(this.ReturnCode);
			this.EncodeEnd();
		}
	}       // message_connack
}
