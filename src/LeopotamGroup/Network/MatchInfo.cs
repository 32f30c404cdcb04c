/*
 * Match data passed to Match.Instance.Init, held as plain public fields.
 */
namespace LeopotamGroup.Network
{
    public class MatchInfo
    {
        public int localColor;
        public int remoteColor;
        public int botLevel;
        public int botUnit;
    }
}
