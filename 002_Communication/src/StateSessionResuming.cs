/*
 * Transient state: entering it resumes the hub manager and switches straight to
 * StateSessionStarted, so SessionResuming is visible only during that call.
 */
namespace Communication
{
    public class StateSessionResuming : StateSessionActiveBase
    {
        public override void EnterState(IStateMachine app)
        {
            app.ResumeHubManager();
            app.SetState(new StateSessionStarted());
        }

        public override AppCoreState State
        {
            get
            {
                return AppCoreState.SessionResuming;
            }
        }
    }
}
