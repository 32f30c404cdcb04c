/*
 * Callback shape for account creation: an error, then login and password.
 */
namespace LeopotamGroup.Network
{
    public delegate void NetworkAccountCreateHandler(string error, string login, string password);
}
