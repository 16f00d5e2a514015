/*
 * Manages a top-most overlay that shows loading and bad-connection states. Open resets the
 * switches and starts hidden. Each UI tick polls connection quality: above 2000 it marks the
 * connection bad and shows the overlay, and at or below 2000 it hides the overlay unless ShowForce
 * set the force flag. ShowForce and HideForce toggle that flag, and SetBadConnection reads it to
 * choose its switch indices.
 */
using Frontend.Data;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Util;

namespace Frontend.UI.Windows.Main {
	public class LoadingOverlayWindow : Window<MainUI> {

		/// <summary>
		/// ShowForce sets this flag and HideForce clears it; while it is set, the tick does not
		/// hide the overlay and SetBadConnection picks different bad-connection states.
		/// </summary>
		private bool m_bForceShow = false;

		public LoadingOverlayWindow(MainUI _ui)
			: base(_ui, "GUI/Main/LoadingOverlayWindow.raw.nui", EWindowLayer.TopMost, "", true) {

		}

		public static new void PreloadElements(PreloadTracker _tracker) {
			Window<MainUI>.AddTemplate(_tracker, "GUI/Main/LoadingOverlayWindow.raw.nui");
		}

		public void Open() {
			this.SetBadConnection(false);
			this.OpenHidden();
		}

		public void Close() {
			this.Close(false);
		}

		public void ShowForce() {
			m_bForceShow = true;

			NuiManager.Instance.SendUpdate((factory) => {
				SwitchProxy swtBadConnection = factory.Create<SwitchProxy>(Name + "@swtBadConnection");
				swtBadConnection.CurrentIndex = 0;

				SwitchProxy swtLoading = factory.Create<SwitchProxy>(Name + "@swtLoading");
				swtLoading.CurrentIndex = 0;
			});

			this.Show();

			base.BringToFront();
		}

		public void HideForce() {
			m_bForceShow = false;

			this.Hide();
		}

		public override void OnUIUpdateTick() {
			base.OnUIUpdateTick();

			int iConnectionQuality = DataManager.GetConnectionQuality();
			if (iConnectionQuality > 2000) {
				this.SetBadConnection(true);

				if (this.IsHidden) {
					this.Show();
					base.BringToFront();
				}
			}
			else if (iConnectionQuality <= 2000) {
				if (!this.IsHidden && !m_bForceShow) {
					this.Hide();
				}

				this.SetBadConnection(false);
			}
		}

		private void SetBadConnection(bool _bBadConnectivity) {
			NuiManager.Instance.SendUpdate((factory) => {
				SwitchProxy swtBadConnection = factory.Create<SwitchProxy>(Name + "@swtBadConnection");
				SwitchProxy swtLoading = factory.Create<SwitchProxy>(Name + "@swtLoading");

				if (_bBadConnectivity) {
					// When the connection is bad and the flag is set, swtBadConnection goes to
					// state 2 and loading stays at 0; when it is bad and the flag is clear, both
					// switches go to state 1.
					swtBadConnection.CurrentIndex = (m_bForceShow) ? 2 : 1;
					swtLoading.CurrentIndex = (m_bForceShow) ? 0 : 1;
				}
				else {
					swtBadConnection.CurrentIndex = 0;
					swtLoading.CurrentIndex = 0;
				}
			});
		}
	}
}
