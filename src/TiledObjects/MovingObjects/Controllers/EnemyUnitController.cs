using GamePlay;
using TiledObjects.Props;

namespace TiledObjects.MovingObjects.Controllers
{
    // The bot's controller: on its turn it heads for the level's artefact, and gives its turn up when it cannot move.
    public class EnemyUnitController : UnitController
    {
        bool _deciding;

        public EnemyUnitController(MovingObject unit)
            : base(unit)
        {
            _unit.PathFinder.HeuristicAggression = _unit.DifficultyLevel;
        }

        public override void Decide()
        {
            if (_deciding || !Match.IsInstanceCreated() || Match.Instance.CurrentTurnUnit != _unit || _unit.MadeMoves >= _unit.TurnMoves)
            {
                return;
            }
            _deciding = true;
            Artefact goal = Game.Instance.CurrentLevel.Artefact;
            if (goal == null || !TryFindPathTo(goal))
            {
                ConsumeTotalTurn();
                OnMovesMade();
            }
            _deciding = false;
        }
    }
}
