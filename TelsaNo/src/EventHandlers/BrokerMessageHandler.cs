/*
 * Base for broker event handlers: its constructor writes the shared client list and config into
 * abstract properties, which the subclasses override with auto-properties.
 */
using System.Collections.Generic;
using TelsaNo;

namespace TelsaNo.EventHandlers
{
    public abstract class BrokerMessageHandler
    {
        public abstract List<ConnectedClient> ReferenceList { get; set; }
        public abstract NorleRioInterfaceConfig Config { get; set; }

        protected BrokerMessageHandler(ref List<ConnectedClient> clientList, ref NorleRioInterfaceConfig config)
        {
            ReferenceList = clientList;
            Config        = config;
        }
    }
}
