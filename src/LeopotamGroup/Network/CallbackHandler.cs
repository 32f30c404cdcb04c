/*
 * Callback taking an error string, then a data string, as Ping's answer.
 */
namespace LeopotamGroup.Network
{
    public delegate void CallbackHandler(string error, string data);
}
