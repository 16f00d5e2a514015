/*
 * Shows a top-most transition window while the meshes of a new base ground visual load. Open
 * starts the mesh loads and counts them down through OnMeshLoaded. OnWindowStateChanged marks when
 * the open animation has finished. OnNextFrame shows the loading overlay once a delay has passed,
 * and raises LoadingFinished when the window is opened and no loads are pending. Close hides the
 * overlay if it was shown.
 */
using System.Collections.Generic;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Draw;
using SyraLin.Localization;
using SyraLin.Util;
using SyraLin.Math;

namespace Frontend.UI.Windows.Base
{
    /// <summary>
    /// Window shown when a base expansion is performed. Used to keep the camera position until all assets are loaded and reduce glitches.
    /// </summary>
    public class BaseExpansionTransitionWindow : Window<BaseUI>
    {
        /// <summary>
        /// Raised from OnNextFrame on every frame while the window is opened and the pending load
        /// count is zero.
        /// </summary>
        public event Changed LoadingFinished;
        /// <summary>
        /// Number of mesh loads still pending; Open sets it and each load callback lowers it by
        /// one.
        /// </summary>
        private int m_LoadingCount = 0;
        private bool m_bIsOpened = false;
        private float m_StartTime;
        /// <summary>
        /// Seconds after Open before the loading overlay is forced visible.
        /// </summary>
        private float s_LoadingDelay = 1.5f;
        private bool m_bLoadingCirleShown = false;


        public BaseExpansionTransitionWindow(BaseUI _baseUI)
            : base(_baseUI, "GUI/TransitionWindow.raw.nui", EWindowLayer.TopMost, "_BaseExpansion")
        {
            WindowStateChanged += OnWindowStateChanged;
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            Window<BaseUI>.AddTemplate(_tracker, "GUI/TransitionWindow.raw.nui", false);
        }

        public void Open(GameStaticData.MDBaseGroundVisuals _mdBaseGroundVisuals)
        {
            OpenModal(false);
            // Reset here so the finish check waits for the opening transition of this call.
            m_bIsOpened = false;
            m_StartTime = Application.Instance.Timer.Time;
            m_bLoadingCirleShown = false;

            List<string> files = new List<string>();

            files.Add(_mdBaseGroundVisuals.Asset.Mesh.FileName);

            if (_mdBaseGroundVisuals.AssetRubbleTop != null)
            {
                files.Add(_mdBaseGroundVisuals.AssetRubbleTop.Mesh.FileName);
            }
            if (_mdBaseGroundVisuals.AssetRubbleSide != null)
            {
                files.Add(_mdBaseGroundVisuals.AssetRubbleSide.Mesh.FileName);
            }

            // Set before any load is requested, so a callback arriving during the loop decrements
            // a count that is already set.
            m_LoadingCount = files.Count;            

            foreach (string file in files)
            {
                Application.Instance.ResManager.LoadMesh("DATA:" + file, OnMeshLoaded);
            }
        }

        private void OnMeshLoaded(SyraLin.Draw.IMesh Material, object context)
        {
            m_LoadingCount--;            
        }

        public override void OnNextFrame(float _deltaTime)
        {
 	        base.OnNextFrame(_deltaTime);

            // The overlay is shown only once per Open, after the 1.5 second delay.
            if (m_StartTime + s_LoadingDelay <= Application.Instance.Timer.Time && !m_bLoadingCirleShown)
            {
                Application.Instance.LoadingOverlayWindow.ShowForce();
                m_bLoadingCirleShown = true;
            }

            if ((m_bIsOpened == true) && (m_LoadingCount == 0))
            {
                Finished();                
            }
        }

        private void Finished()
        {
            if (LoadingFinished != null)
            {
                LoadingFinished();
            }
        }

        public new void Close()
        {
            // Hides the overlay only if this window forced it visible.
            if (m_bLoadingCirleShown == true)
            {
                Application.Instance.LoadingOverlayWindow.HideForce();
            }
            base.Close(false);
        }

        private void OnWindowStateChanged(EWindowState _old, EWindowState _new)
        {
            // Only the Opening to Opened transition counts, so the finish check waits for the open
            // animation to end.
            if (_old == EWindowState.Opening && _new == EWindowState.Opened)
            {
                m_bIsOpened = true;
            }
        }
       
    }
}
