/* ---------------------------------------------------------------- */
/* BODY */
using MqttSnUdpBridge.Packet;
    
namespace MqttSnUdpBridge.Packet.Parsed
{
    /// <summary>in order to not completely freak out on reserved 
    /// packet types, dont' break on those.
    /// provide a capability.
    /// </summary>
    sealed class MqttsnReserved19 : MqttsnParsedMsg
	{
		public MqttsnReserved19(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Reserved19)
		{
			if (raw != null)
			{
				this.Decode(raw);
			}
		}

		/// <summary>Decode from packet.
		/// Check decodeok/fail. Rethrow exceptions, if we get data errors. </summary>
		public override void Decode(MqttsnRawPacket pkt)
		{
			// Maintain
			this.DecodeStart(pkt);
			// CUSTOM PARSING
			this.RdSkip(this.RdGetRemainingLength());
			this.DecodeEnd();
		}

	}
}
