using MqttSnUdpBridge.Utilities;
using System;
using System.Linq;

namespace MqttSnUdpBridge.Packet.Parsed
{
	/* ---------------------------------------------------------------- */

	sealed class MqttsnConnect : MqttsnParsedMsg
	{
		/// <summary>Specify the flags.
		/// </summary>
		public MqttsnFlags Flags;
		public int ProtocolId;
		public int Duration;
		public MqttsnStringByteConverter ClientId;

		/// <summary>constructor. If null passed, start empty.</summary>
		public MqttsnConnect(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Connect)
		{
			this.Flags = new MqttsnFlags();
			this.ProtocolId = 0;
			this.Duration = 0;
			this.ClientId = new MqttsnStringByteConverter();
			if (raw != null)
			{
				this.Decode(raw);
			}
		}

		/// <summary>Decode from packet. Check decodeok/fail. Rethrow exceptions, if we get data errors. </summary>
		public override void Decode(MqttsnRawPacket pkt)
		{
			this.DecodeStart(pkt);
			this.Flags.ByteValue = this.Rd8();
			this.ProtocolId = this.Rd8();
			this.Duration = this.Rd16();
			// The client id takes all remaining bytes, so it must stay the last field read.
			this.ClientId = this.RdString();
			this.DecodeEnd();
			if (this.DecodeOk)
			{
				// don't prepend DecodedText += ...
				this.DecodedText = "";
				this.DecodedText += this.Flags.ToString();
				this.DecodedText += string.Format(" p:0x{0}", this.ProtocolId.ToString("x2"));
				this.DecodedText += " d:" + this.Duration;
				this.DecodedText += " c:" + this.ClientId.AsStringSafe;
			}
		}               // decode

		public void Encode()
		{
			var cstrlen = this.ClientId.Length;
			// 6 = length + type + flags (1) + protocol id (1) + duration (2), plus the client id.
			this.EncodeStart(6 + cstrlen);
			this.Flags.Encode(this);
			this.Wr8(this.ProtocolId);
			this.Wr16(this.Duration);
			this.ClientId.Encode(this);
			this.EncodeEnd();
		}
	}
}
