using MqttSnUdpBridge.Packet;
using System;

namespace MqttSnUdpBridge.Packet.Parsed
{
    /* ---------------------------------------------------------------- */
    /* BODY */

    sealed class MqttsnGatewayInfo : MqttsnParsedMsg
    {
        /// <summary>Respond with a gateway ID and addr.
        /// </summary>
        public int GwId;
        public byte[] GwAddr;



        /// <summary>constructor. If null passed, start empty.</summary>
        public MqttsnGatewayInfo(MqttsnRawPacket raw) : base(null, MqttsnMsgType.Gwinfo)
        {
            this.GwId = 0;
            this.GwAddr = new Byte[0];
            if (raw != null)
                this.Decode(raw);
        }

        /// <summary>Decode from packet. Check decodeok/fail. Rethrow exceptions, if we get data errors. </summary>
        public override void Decode(MqttsnRawPacket pkt)
        {
            this.DecodeStart(pkt);
            this.GwId = this.Rd8();
            // Every byte after the gateway id is taken as the address, whatever its length.
            this.GwAddr = this.RdByteArray();
            this.DecodeEnd();
            if (this.DecodeOk)
            {
                this.DecodedText = "gwid: " + this.GwId + "addr:";
                foreach (var b in this.GwAddr)
                    this.DecodedText += " " + b.ToString("x02");
            }
        }               // decode

        public void Encode()
        {
            // 3 = length + type + gwid, plus one byte per address byte.
            int slen = 3 + this.GwAddr.Length;
            this.EncodeStart(slen);
            this.Wr8(this.GwId);
            this.WrBytes(this.GwAddr, 0, this.GwAddr.Length);
            this.EncodeEnd();
        }
    }       

}
