/*
 * Plain counters of wins, losses, retreats and pieces, with no logic.
 */
namespace Data
{
    public class Statistics
    {
        public int NoWins;
        public int NoLoses;
        public int NoRetreats;
        public int NoPieces;
    }
}
