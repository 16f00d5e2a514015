/*
 * Reads and writes plain text on the Android system clipboard by running the work on the
 * application's synchronization context.
 */
using Android.App;
using Android.Content;
using SyraLin.Application;

namespace SyraLin.Input
{
	public static class Clipboard
	{
		public static void SetText( string value )
		{
			// Post returns at once, so the clip may not be set yet when SetText returns; value
			// serves as both the label and the text.
			global::Android.App.Application.SynchronizationContext.Post ((o) =>
			{
				ClipboardManager clipboard = (ClipboardManager) Application.Application.Current.MainActivity.GetSystemService (Context.ClipboardService);
				ClipData clip = ClipData.NewPlainText (value, value);
				clipboard.PrimaryClip = clip;
			}, null);
		}

		public static string GetText()
		{
			string result = null;

			// Send blocks until the delegate has run, so result is filled before the return. It
			// stays null when there is no plain-text clip, and only the first item is read.
			global::Android.App.Application.SynchronizationContext.Send ((o) =>
			{
				ClipboardManager clipboard = (ClipboardManager) Application.Application.Current.MainActivity.GetSystemService (Context.ClipboardService);
				if(clipboard.HasPrimaryClip && clipboard.PrimaryClipDescription.HasMimeType("text/plain"))
				{
					ClipData.Item item = clipboard.PrimaryClip.GetItemAt (0);
					result = item.Text;
				}
			}, null);

			return result;
		}

	}
}
