/*
 * Callback shape carrying a user's login and a group address string.
 */
namespace LeopotamGroup.Network
{
    public delegate void NetworkClientConnectHandler(string userLogin, string groupAddress);
}
