/*
 * Matched callback shape: an int id, a MatchInfo, then target and command strings.
 */
namespace LeopotamGroup.Network
{
    public delegate void NetworkClientMatchedHandler(int id, MatchInfo info, string target, string command);
}
