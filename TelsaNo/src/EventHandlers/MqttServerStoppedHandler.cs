/*
 * Reports broker shutdown through the config's optional InfoMsg callback; the config reference is
 * stored once, at construction.
 */
using System.Threading.Tasks;
using MQTTnet.Server;

namespace TelsaNo.EventHandlers
{
    internal class MqttServerStoppedHandler : IMqttServerStoppedHandler
    {
        private NorleRioInterfaceConfig Config;
        public MqttServerStoppedHandler(ref NorleRioInterfaceConfig config) { Config = config; }

        public Task HandleServerStoppedAsync(System.EventArgs eventArgs)
        {
            // With no InfoMsg callback set, the null-conditional call skips the message and
            // shutdown goes unreported.
            Config.InfoMsg?.Invoke("MQTT Broker Stopped");
            return Task.CompletedTask;
        }
    }
}
