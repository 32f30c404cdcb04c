/*
 * Callback shape for a disconnection, given the reason as a string.
 */
namespace LeopotamGroup.Network
{
    public delegate void NetworkDisconnectedHandler(string reason);
}
