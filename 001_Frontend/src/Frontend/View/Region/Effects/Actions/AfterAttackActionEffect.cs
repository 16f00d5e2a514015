/*
 * Shows what is left after an attack: the base trail, built from the recent-attack trail data,
 * plus a smoke effect at the action's target cell that stays until this effect is disposed.
 */
namespace Frontend.View.Region.Effects.Actions {
    using System;
    public class AfterAttackActionEffect : TrailActionEffect {
        #region References

        private VisEffect m_Smoke;

        #endregion

        #region Constructors

        public AfterAttackActionEffect(RegionView _view, ActionManager.ActionContainer _action) : base(_view, _action, GameStaticData.MDMain.Instance.Region.Actions.RecentAttackTrail, 328000) {
            m_Smoke = new VisEffect(View.Scene, View.SoundScene, GameStaticData.MDMain.Instance.Region.Effects.AfterAttack, View.ConvertGridPositionToWorldPosition(_action.TargetPosition), 0, false, false, false);
            // Scheduled with int.MaxValue, so the smoke stays in its perform phase until Dispose
            // releases it, before the base trail is torn down.
            m_Smoke.SchedulePhase(CRCs.Effect.PhasePerform, int.MaxValue);
        }

        #endregion

        #region IDisposable

        public override void Dispose() {
            if (m_Smoke != null) {
                m_Smoke.Dispose();
                m_Smoke = null;
            }
            base.Dispose();
        }

        #endregion
    }
}
