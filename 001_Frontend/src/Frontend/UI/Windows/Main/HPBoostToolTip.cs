/*
 * Shows a tooltip about an HP boost value, filling its labels with translated text and registering
 * with the back-button controller so that the back button closes it. Open registers the window and
 * Close deregisters it, so opens and closes need to stay paired.
 */
using Frontend.Helper;
using Frontend.UI.Util;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Util;

namespace Frontend.UI.Windows.Main {
	public class HPBoostToolTip : Window<MainUI>, IBtnBackBehaviour {

		public HPBoostToolTip(MainUI _mainUI)
			: base(_mainUI, "GUI/Main/HPBoostToolTip.raw.nui", EWindowLayer.ToolTip) {

		}

		public static new void PreloadElements(PreloadTracker _tracker) {
			Window<MainUI>.AddTemplate(_tracker, "GUI/Main/HPBoostToolTip.raw.nui");
		}

		public void Open(int _iBoost, int _iMinBoost, bool _bCenter) {
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

			// Each proxy is addressed by this window's name plus an element name from the
			// template; both short descriptions receive the same boost value, formatted once by
			// Numbers.Format.
			NuiManager.Instance.SendUpdate((factory) => {
				LabelProxy lblDescription = factory.Create<LabelProxy>(Name + "@lblDescription");
				LabelProxy lblDescriptionValue = factory.Create<LabelProxy>(Name + "@lblHPBoostHitpointShortDescription");
				LabelProxy lblDescriptionDamgeValue = factory.Create<LabelProxy>(Name + "@lblHPBoostDamageShortDescription");

				string strBoost = Numbers.Format(_iBoost);

				lblDescription.Text = Localization.Translate("HPBoostDescription");
				lblDescriptionValue.Text = Localization.TranslateFormat("HPBoostHitpointShortDescription", strBoost);
				lblDescriptionDamgeValue.Text = Localization.TranslateFormat("HPBoostDamageShortDescription", strBoost);

				SwitchProxy switchCenter = factory.Create<SwitchProxy>(Name + "@swtCenter");
				// The swtCenter switch chooses between two template states: state 0 when centering
				// is requested and state 1 otherwise.
				switchCenter.CurrentIndex = (_bCenter) ? 0 : 1;
			});

			Open(false);
		}

		public void Close() {
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

			Close(false);
		}

		/// <summary>
		/// The back button goes through Close so that the window deregisters from the controller
		/// before it closes.
		/// </summary>
		void IBtnBackBehaviour.OnBtnBackPressed() {
			this.Close();
		}
	}
}
