using GameState;
using GameStaticData;
using Frontend.UI.Windows;
using Frontend.View;
using SyraLin.Util;
using SyraLin.Math;
using Magma.NUI.Proxy;
using Magma.NUI;
using Frontend.View.Base;
using Frontend.View.Base.VisEntities;
using Frontend.UI.Util;
using Frontend.Data;

namespace Frontend.UI.Windows.Base
{	
	/// <summary>
	/// Floating text above an extraction building upon extraction.
	/// </summary>
	public class BuildingCollectResourceFloatingTextWindow : Window<BaseUI>
	{
		private VisBuilding m_VisBuilding = null;

		/// <summary>
		/// The unique number is passed to the base window so several floating texts can exist at
		/// once without clashing names.
		/// </summary>
		public BuildingCollectResourceFloatingTextWindow(BaseUI _baseUI, int _iUniqueNumber)
        : base(_baseUI, "GUI/Base/BuildingCollectResourceFloatingTextWindow.raw.nui", EWindowLayer.GameOverlay, _iUniqueNumber.ToString())
        {         
        }

		/// <summary>
		/// Preload the window.
		/// </summary>
		/// <param name="_tracker">Preload tracker.</param>
		public static void PreloadElements(PreloadTracker _tracker)
        {
            Window<BaseUI>.AddTemplate(_tracker, "GUI/Base/BuildingCollectResourceFloatingTextWindow.raw.nui", true);
        }

		/// <summary>
		/// Open and display the floating text window.
		/// </summary>
		/// <param name="_visBuilding">Extraction building visual entity.</param>
		/// <param name="_amountCollected">Amount of resources that were extracted.</param>
        public void Open(VisBuilding _visBuilding, double _amountCollected)
        {
			// A null building leaves the window unopened and nothing subscribed.
			if (_visBuilding == null)
			{
				return;
			}

			m_VisBuilding = _visBuilding;
			// Subscribed so the text follows the building when it moves; Close unsubscribes it
			// again.
			m_VisBuilding.PositionWorldChanged += OnPositionWorldChanged;
			
			NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
            {
                LabelProxy lbl = factory.Create<LabelProxy>(Name + "@lblText");
                lbl.Text = _amountCollected.Format(Numbers.ERoundingMode.Floor);

                SwitchProxy hidetext = factory.Create<SwitchProxy>(Name + "@swtHideText");
                // Index 0 shows the text; ForceClose switches it to 1 to hide it at once.
                hidetext.CurrentIndex = 0;
            });

            // UpdatePosition returns early unless the window is open, so it must run after Open.
            Open(false);
			UpdatePosition();
            SendToBack();
			Hide(false);
        }
		
		/// <summary>
		/// Close the window with the standard "close" animation.
		/// </summary>
		public new void Close()
		{
			// Unsubscribing keeps the building from holding this window and repositioning it after
			// close.
			if (m_VisBuilding != null)
			{
				m_VisBuilding.PositionWorldChanged -= OnPositionWorldChanged;
			}
			base.Close(true);
		}

		/// <summary>
		/// Force close the window. The window will close immediately.
		/// </summary>
        public void ForceClose()
        {
            if (IsOpen)
            {
                Close();
            }

			// The text is hidden right away even if the close animation is still playing.
			NuiManager.Instance.SendUpdate((ProxyFactory _factory) =>
			{						
                SwitchProxy hidetext = _factory.Create<SwitchProxy>(Name + "@swtHideText");
                hidetext.CurrentIndex = 1;
            });

        }

		/// <summary>
		/// Shows whether the window is open or currently play the closing animation.
		/// </summary>
		/// <returns>True, if the window is open or currently playing the closing animation.</returns>
        public bool IsOpenOrClosing()
        {
            return (IsOpen || WindowState == EWindowState.Closing);
        }

        public override void OnNextFrame(float _deltaTime)
        {
            // Calling Close once the state is Closed makes sure the building event is unsubscribed
            // after the window closes by other means.
            if (WindowState == EWindowState.Closed)
            {
                Close();
            }           
        } 
        
        ////////////////////////////////////////////////////////////////
        // Event Handling

        public override void OnUIUpdateTick()
        {
        }

        public override void OnCameraZoomFactorChanged()
        {
            base.OnCameraZoomFactorChanged();
            UpdatePosition();
        }

        public override void OnCameraPositionChanged()
        {
            base.OnCameraPositionChanged();
            UpdatePosition();
        }

		private void OnPositionWorldChanged()
		{
			UpdatePosition();
		}

        /// <summary>
		/// Force an udpate of the floating text position.
		/// </summary>
        public void UpdatePosition()
        {
            if (!IsOpen || m_VisBuilding == null)
            {
                return;
            }

			// The anchor is raised by one grid cell in Y above the building's world position so
			// the text floats above it.
			Vector2 screen = UI.View.ConvertWorldToScreen(m_VisBuilding.PositionWorld + new Vector3(0, UI.View.GridResolution.Y, 0), false);

            NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
            {
				WindowProxy wnd = factory.Create<WindowProxy>(Name + "@");
				wnd.TranslationX = new Measure{ Count = screen.X, Unit = Unit.Pixel };
				wnd.TranslationY = new Measure{ Count = screen.Y, Unit = Unit.Pixel };
            });
        }		
	}
}
