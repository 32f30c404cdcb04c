/*
 * Base for tile objects that move. Start builds the state machine, then the controller, then calls
 * OnInitialized; subclasses fill in these empty hooks. Each frame, Update is forwarded to the
 * controller if one exists. On destroy, the state machine is torn down and the controller
 * disposed.
 */
namespace TiledObjects.MovingObjects
{
    public abstract class MovingObject : TiledObject
    {
        public enum States
        {
            Idle,
            IdleAdd,
            Move,
            ClimbUpLadder,
            ClimbDownLadder,
            ClimbUpPlaform,
            ClimbDownPlatform,
            ClimbUpStairs,
            ClimbDownStairs,
            PullLever,
            JumpUp,
            JumpDown,
            JumpSide,
            Climb,
            ThrowWhip,
            SearchVase,
            PickUpTorch,
            Win
        }

        public MovingObjectController Controller { get; protected set; }

        void Start()
        {
            // The order matters: the controller is created after the state machine, so it can use
            // it, and OnInitialized sees both.
            CreateFSM();
            CreateController();
            OnInitialized();
        }

        void Update()
        {
            // The controller stays null unless a subclass sets it in CreateController.
            if (Controller != null)
            {
                Controller.Update();
            }
        }

        void OnDestroy()
        {
            DestroyFSM();
            if (Controller != null)
            {
                Controller.Dispose();
            }
        }

        protected virtual void CreateFSM()
        {
        }

        protected virtual void CreateController()
        {
        }

        protected virtual void OnInitialized()
        {
        }

        protected virtual void DestroyFSM()
        {
        }

        protected virtual void OnDrawGizmosSelected()
        {
        }
    }
}
