// Stand-in for the ShortcutBadger binding (ME.Leolin.Shortcutbadger): a launcher without icon badges.
using System;

namespace ME.Leolin.Shortcutbadger
{
	public static class ShortcutBadger
	{
		public static void SetBadge(global::Android.Content.Context context, int badgeCount)
		{
			Console.WriteLine("[ShortcutBadger] badge {0} (launcher shows none)", badgeCount);
		}
	}
}
