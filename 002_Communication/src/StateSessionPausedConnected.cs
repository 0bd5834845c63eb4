/*
 * Paused state whose connection is still up: it keeps the disconnected pause's entry and Stop
 * behaviour, but Resume moves on to StateSessionResuming.
 */
namespace Communication
{
    public class StateSessionPausedConnected : StateSessionPausedDisconnected
    {
        public override void Resume(IStateMachine app)
        {
            app.SetState(new StateSessionResuming());
        }

        public override AppCoreState State
        {
            get
            {
                return AppCoreState.SessionPausedConnected;
            }
        }
    }
}
