/*
 * Delegate types for connect and disconnect callbacks, and for passing each parsed message along
 * with its topic.
 */
using System.Threading.Tasks;
using static TelsaNo.Utilities.ArrayUtilities;

namespace TelsaNo
{
    public delegate Task ConnectedDelegate();

    public delegate Task DisconnectedHandler();

    public delegate Task ParsedMessageHandler(string topic, object msg);
}
