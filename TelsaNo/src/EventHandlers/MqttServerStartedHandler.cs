/*
 * Reports broker start-up through the config's optional InfoMsg callback; the config reference is
 * stored once, at construction.
 */
using System.Threading.Tasks;
using MQTTnet.Server;

namespace TelsaNo.EventHandlers
{
    internal class MqttServerStartedHandler : IMqttServerStartedHandler
    {
        private NorleRioInterfaceConfig Config;

        internal MqttServerStartedHandler(ref NorleRioInterfaceConfig config) { Config = config; }

        public Task HandleServerStartedAsync(System.EventArgs eventArgs)
        {
            // With no InfoMsg callback set, the null-conditional call skips the message and
            // startup goes unreported.
            Config.InfoMsg?.Invoke("MQTT Broker Started");
            return Task.CompletedTask;
        }
    }
}
