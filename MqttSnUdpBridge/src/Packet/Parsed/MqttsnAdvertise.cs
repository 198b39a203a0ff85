using MqttSnUdpBridge.Utilities;
using System.Linq;
using MqttSnUdpBridge.Packet;

namespace MqttSnUdpBridge.Packet.Parsed
{
	/* ---------------------------------------------------------------- */

	sealed class MqttsnAdvertise : MqttsnParsedMsg
	{
		/// <summary>Advertise the gateway ID and time interval.
		/// </summary>

		public int GwId;
		public int Duration;

		/// <summary>constructor. If null passed, start empty.</summary>
		public MqttsnAdvertise(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Advertise)
		{
			this.GwId = 0;
			this.Duration = 0;
			if (raw != null)
				this.Decode(raw);
		}

		/// <summary>Decode from packet. Check decodeok/fail. Rethrow exceptions, if we get data errors. </summary>
		public override void Decode(MqttsnRawPacket pkt)
		{
			this.DecodeStart(pkt);
			// The body is exactly 1 byte of gateway id followed by a 16-bit duration. Extra bytes
			// fail DecodeEnd.
			this.GwId = this.Rd8();
			this.Duration = this.Rd16();
			this.DecodeEnd();
			if (DecodeOk)
			{
				this.DecodedText += "gwid: " + this.GwId + "duration: " + this.Duration;
			}
		}               // decode

		public void Encode()
		{
			// 5 = length + type + gwid (1) + duration (2).
			this.EncodeStart(5);
			this.Wr8(this.GwId);
			this.Wr16(this.Duration);
			this.EncodeEnd();
		}
	}       // message_advertise
}
