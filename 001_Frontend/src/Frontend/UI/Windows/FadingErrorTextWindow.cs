/*
 * Shows one line of text in a given colour on the topmost layer. Show writes the label's text and
 * colour (CodeRed by default) through a NUI update, brings the window to the front, opens it and
 * then at once calls Close(true).
 */
using Frontend.UI;
using Magma;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Util;

namespace Frontend.UI.Windows
{
	public class FadingErrorTextWindow<T> : Window<T> where T : UI
	{
		public FadingErrorTextWindow(T _UI, string _postfix) : base(_UI, "GUI/FadingErrorTextWindow.raw.nui", EWindowLayer.TopMost, _postfix, true)
		{
		}

		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/FadingErrorTextWindow.raw.nui", false);
		}

		public void Show(string _text, string _sColor = "CodeRed")
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
											   {
												   // The label proxy is addressed as the window name
												   // plus "@lblText", so each postfixed instance writes
												   // only to its own label.
												   LabelProxy errorLabel = factory.Create<LabelProxy>(Name + "@lblText");
												   errorLabel.Text = _text;
												   errorLabel.TextColor = _sColor;
											   });

			BringToFront();
			Open(false);
			Close(true);
		}
	}
}
