/*
 * Bundles the outcome of a finished fight with the server's completion message and flags for which
 * kind of fight it was.
 */
namespace Pellabex.Quaneno
{
    public class FightCompleteResult
    {
        public bool isTournament;
        public int winnerIndex;
        public Net.FightCompleteMessage message;
        public FightResult result;
        public bool isReplay;
        public bool isTraining;
        public bool isMapNode;

        /// <summary>
        /// The three mode flags default to false, so an ordinary fight needs only the winner,
        /// message, tournament flag and result.
        /// </summary>
        public FightCompleteResult(
            int winnerIndex,
            Net.FightCompleteMessage message,
            bool isTournament,
            FightResult result,
            bool isReplay = false,
            bool isTraining = false,
            bool isMapNode = false
        )
        {
            this.winnerIndex = winnerIndex;
            this.message = message;
            this.isTournament = isTournament;
            this.result = result;
            this.isReplay = isReplay;
            this.isTraining = isTraining;
            this.isMapNode = isMapNode;
        }
    }
}
