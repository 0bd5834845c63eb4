/*
 * Paused session state: entering it pauses the hub manager, Stop moves to StateSessionStopped, and
 * State reports SessionPausedDisconnected to callers such as LoadingHelper.
 */
namespace Communication
{
    public class StateSessionPausedDisconnected : AbstractState
    {
        public override void EnterState(IStateMachine app)
        {
            app.PauseHubManager();
        }

        public override void Stop(IStateMachine app)
        {
            app.SetState(new StateSessionStopped());
        }

        public override AppCoreState State
        {
            get
            {
                return AppCoreState.SessionPausedDisconnected;
            }
        }
    }
}
