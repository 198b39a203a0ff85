namespace MqttSnUdpBridge
{
    using System.Collections.Generic;
    using Packet.Parsed;

    /// <summary>
    /// A topic name that a REGISTER/REGACK pair has given an id.
    /// </summary>
    public class MqttsnTopicId
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Topic ids to names, learnt from the REGISTER and REGACK frames that pass the bridge. A
    /// REGISTER is staged by its message id; the REGACK with the same message id and return code 0
    /// commits its topic id.
    /// </summary>
    public class MqttsnTopicTable
    {
        private readonly Dictionary<int, string> stagedByMsgId = new Dictionary<int, string>();
        private readonly Dictionary<int, MqttsnTopicId> topicsById = new Dictionary<int, MqttsnTopicId>();

        public void Step_REGISTER(MqttsnRegister register)
        {
            lock (topicsById)
            {
                stagedByMsgId[register.MsgId] = register.TopicName.AsStringSafe;
            }
        }

        public void StepRegisterAck(MqttsnRegack regack)
        {
            lock (topicsById)
            {
                if (regack.ReturnCode == 0 && stagedByMsgId.Remove(regack.MsgId, out string name))
                {
                    topicsById[regack.TopicIdInPacket] = new MqttsnTopicId() { Name = name };
                }
            }
        }

        /// <summary>
        /// Null when the id has not been registered.
        /// </summary>
        public MqttsnTopicId FindById(int topicId)
        {
            lock (topicsById)
            {
                return topicsById.TryGetValue(topicId, out MqttsnTopicId topic) ? topic : null;
            }
        }
    }

    /// <summary>
    /// The table that the decoders use; the program hands its own table in here.
    /// </summary>
    public static class StaticTopicTable
    {
        public static MqttsnTopicTable TopicTable { get; set; } = new MqttsnTopicTable();
    }
}
