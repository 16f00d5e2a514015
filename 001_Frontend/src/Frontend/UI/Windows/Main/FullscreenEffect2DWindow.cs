/*
 * Runs a 2D resource-collect effect inside a fullscreen window on the tooltip layer.
 * PlayResourceCollectEffect2D creates a CollectEffect2D. The window then passes its per-frame and
 * UI-tick calls to that effect until the effect reports completion. Completion clears the effect,
 * closes the window and runs the caller's callback. Playing an effect does not open the window;
 * callers use Open for that.
 */
using System;
using Magma.NUI;
using Magma.NUI.Events;
using SyraLin.Util;
using Frontend.View.ViewEffects;

namespace Frontend.UI.Windows.Main{
    public class FullscreenEffect2DWindow : Window<MainUI>
    {
        #region - class members

        private CollectEffect2D m_ResourceCollectEffect2D;

        #endregion

        #region - c'tors

        public FullscreenEffect2DWindow(MainUI _mainUI, string _sPostfix) 
        : base(_mainUI, "GUI/FullscreenEffect2D.raw.nui", EWindowLayer.ToolTip, _sPostfix, true) {}
        public static void PreloadElements(PreloadTracker _tracker) {
            AddTemplate(_tracker, "GUI/FullscreenEffect2D.raw.nui", true);
        }

        #endregion

        #region - public methods

        public void Open() {
            Open(false);
        }

        public void Close() {
            Close(true);
        }
        public override void OnNextFrame(float _deltaTime) {
            if(m_ResourceCollectEffect2D != null) {
                m_ResourceCollectEffect2D.OnNextFrame(_deltaTime);
            }
        }

        public override void OnUIUpdateTick() {
            if(m_ResourceCollectEffect2D != null) {
                m_ResourceCollectEffect2D.OnUIUpdateTick();
            }
        }

        /// <summary>
        /// Only one effect runs at a time. A call made while an effect is active is ignored, and so
        /// is its _onComplete.
        /// </summary>
        public void PlayResourceCollectEffect2D(GameStaticData.EResourceType _type, string _sEffectSourcePath, int _iCount, Action _onComplete = null) {
            if (m_ResourceCollectEffect2D == null){
                m_ResourceCollectEffect2D = new CollectEffect2D(_type, Name, _sEffectSourcePath, _iCount, () => {
                    // The field is cleared before Close and _onComplete, so a new effect can be
                    // started from within _onComplete.
                    m_ResourceCollectEffect2D = null;
                    Close();
                    if (_onComplete != null)
                        _onComplete();
                    }
                );               
            }
        }
    
        #endregion
    }
}
