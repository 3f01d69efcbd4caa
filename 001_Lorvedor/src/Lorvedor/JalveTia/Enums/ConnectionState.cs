/*
 * Connection lifecycle states; Disconnected is 0, so it is the default value.
 */
namespace Lorvedor.JalveTia.Enums
{
    public enum ConnectionState
    {
        Disconnected,
        Connected,
        Connecting,
        Reconnecting,
        Disconnecting
    }
}
