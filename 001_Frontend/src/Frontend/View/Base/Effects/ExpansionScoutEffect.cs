/*
 * Reloads the base view at the next terrain level without a cutscene. The constructor opens the
 * loading window for the next ground at once, the end of loading reactivates the view, and the
 * loaded view closes the window and disposes the effect. Ground sizes are looked up by the area's
 * Width and Height.
 */
namespace Frontend.View.Base.Effects {
    public class ExpansionScoutEffect : ViewEffect<BaseView> {
        private int m_NextBaseTerrainLevel;
        private GameStaticData.MDBaseGround m_NextGround;
        private GameStaticData.MDBaseGround m_CurrGround;
        private GameStaticData.MDBaseArea m_CurrArea;
        private GameStaticData.MDBaseArea m_NextArea;

        public ExpansionScoutEffect(BaseView _view, int _currBaseTerrainLevel, int _nextBaseTerrainLevel, GameStaticData.EBaseGroundType _type)
          :
          base(_view) {
            m_NextBaseTerrainLevel = _nextBaseTerrainLevel;
            m_CurrArea = GameStaticData.MDMain.Instance.Base.Areas.GetById(_currBaseTerrainLevel);
            m_CurrGround = GameStaticData.MDMain.Instance.Base.GetBaseGround(m_CurrArea.Width, m_CurrArea.Height);
            m_NextArea = GameStaticData.MDMain.Instance.Base.Areas.GetById(_nextBaseTerrainLevel);
            m_NextGround = GameStaticData.MDMain.Instance.Base.GetBaseGround(m_NextArea.Width, m_NextArea.Height);

            // The handler is hooked before Open so LoadingFinished cannot be missed.
            View.UI.BaseExpansionTransitionWindow.LoadingFinished += OnBaseExpansionTransitionWindowLoadingFinished;
            View.UI.BaseExpansionTransitionWindow.Open(m_NextGround.Visuals.GetByKey(_type));
        }

        public override void Dispose() {
            m_NextGround = null;
            m_CurrGround = null;
            m_CurrArea = null;
            m_NextArea = null;

            base.Dispose();
        }

        private void OnBaseExpansionTransitionWindowLoadingFinished() {
            View.UI.BaseExpansionTransitionWindow.LoadingFinished -= OnBaseExpansionTransitionWindowLoadingFinished;

            View.ViewLoaded += OnViewLoaded;
            // Same base, mode and type as before. ViewLoaded is hooked first so the completion is
            // seen.
            View.Activate(new BaseViewParameter(View.Mode, View.CurrentBaseId, View.CurrentBaseType, true));
        }

        private void OnViewLoaded() {
            View.ViewLoaded -= OnViewLoaded;
            View.UI.BaseExpansionTransitionWindow.Close();

            Dispose();
        }
    }
}
