/*
 * Wraps a modal system-information window built from a raw NUI template: PreloadElements registers
 * that template, Open shows it modally and Close closes it.
 */
using SyraLin.Util;

namespace Frontend.UI.Windows.Main {
	public class EnergySavingModeWindow : Window<MainUI> {

		public EnergySavingModeWindow(MainUI _ui)
			: base(_ui, "GUI/Main/EnergySavingModeWindow.raw.nui", EWindowLayer.SystemInformation) {
			
		}

		public static new void PreloadElements(PreloadTracker _tracker) {
			Window<MainUI>.AddTemplate(_tracker, "GUI/Main/EnergySavingModeWindow.raw.nui");
		}

		public void Open() {
			this.OpenModal();
		}

		public void Close() {
			this.Close(true);
		}
	}
}
