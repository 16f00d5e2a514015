/*
 * Shows Android notifications and schedules local ones, keeping its state in static fields that
 * all calls share. Init must run first. It stores the context, start activity and title that every
 * other method uses. It also restores scheduled-alarm ids and inbox groups from the
 * "LocalNotifications" shared preferences, which AddLocalNotification, CreateInboxNotification and
 * CancelAllLocalNotifications keep up to date. Push messages go to ShowPushNotification, which
 * throttles sound and vibration and can stack a group's messages into one inbox notification.
 * RequestPushToken queues callbacks, and DispatchToken answers them on the app thread.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using SyraLin.Math.Base;
using ME.Leolin.Shortcutbadger;

namespace SyraLin.Notification
{
    public static partial class NotificationManager
    {
        /// <summary>
        /// Set only by Init. AddLocalNotification, RequestPushToken and CreateInboxNotification use
        /// it without a check, while CancelAllLocalNotifications and DispatchPushCommand return or
        /// skip when it is null.
        /// </summary>
        private static Context s_Context;
        /// <summary>
        /// Last play time of each sound name, used to mute a sound repeated within 5 seconds.
        /// Entries are never removed.
        /// </summary>
        private static Dictionary<string, DateTime> s_SoundLastPlayed = new Dictionary<string, DateTime>();
        /// <summary>
        /// MinValue lets the first vibration through, since MinValue plus 5 seconds is earlier than
        /// any current time.
        /// </summary>
        private static DateTime s_LastVibration = DateTime.MinValue;
        /// <summary>
        /// Small icon resource id used by every notification and scheduled alarm. It is 0 until
        /// IconId is set.
        /// </summary>
        private static int s_IconId = 0;
        private static Type s_ActivityType = null;
        /// <summary>
        /// Holds one id per alarm set by AddLocalNotification. The id becomes the intent's data
        /// URI, which lets CancelAllLocalNotifications rebuild a matching intent for each alarm.
        /// The list is saved under "Ids" so this still works after a restart.
        /// </summary>
        private static List<Guid> s_LocalNotifications = new List<Guid>();
        /// <summary>
        /// Callbacks waiting for a push token. Every access locks on the list itself, because
        /// DispatchToken reads it inside a delegate run on the app thread.
        /// </summary>
        private static List<PushTokenMethod> s_PushTokeRequests = new List<PushTokenMethod>();
        /// <summary>
        /// Lines of each inbox group in arrival order. Init restores them and
        /// CreateInboxNotification saves them; only CancelAllLocalNotifications empties the
        /// dictionary.
        /// </summary>
        private static Dictionary<string, List<string>> s_InboxGroups = new Dictionary<string, List<string>>();
        /// <summary>
        /// Most lines one inbox notification shows. Older entries are only counted in the summary
        /// text.
        /// </summary>
        private static int s_MaxInboxEntries = 5;
        private static string s_ContentTitle;

        public static void Init(Context activity, Type startActivity, string[] senderIds, string title)
        {
            GcmBroadcastReceiver.SENDER_IDS = senderIds;
            s_ContentTitle = title;
            s_Context = activity;
            s_ActivityType = startActivity;

            // Preferences under this name are written by AddLocalNotification and
            // CreateInboxNotification and cleared by CancelAllLocalNotifications.
            var nc = s_Context.GetSharedPreferences("LocalNotifications", FileCreationMode.Private);

            if (nc != null)
            {
                // A string set has no order, which does not matter here because the ids are only
                // used to cancel alarms. Values that do not parse as a Guid are skipped.
                var idsSet = nc.GetStringSet("Ids", null);
                if (idsSet != null)
                {
                    foreach (var value in idsSet)
                    {
                        Guid id;
                        if (Guid.TryParse(value, out id))
                        {
                            s_LocalNotifications.Add(id);
                        }
                    }
                }

                var inboxGroupSet = nc.GetStringSet("InboxGroups", null);
                if (inboxGroupSet != null)
                {
                    foreach (var group in inboxGroupSet)
                    {
                        // The entries are stored in order, repeats included, as a JSON list; a set
                        // saved by an earlier version (unordered, repeats merged) is read when there
                        // is no list. A group listed without its own entries is not restored.
                        var inboxList = nc.GetString("InboxEntries/" + group, null);
                        var inboxSet = nc.GetStringSet("Inbox/" + group, null);
                        if (inboxList != null)
                        {
                            s_InboxGroups[group] = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(inboxList);
                        }
                        else if (inboxSet != null)
                        {
                            var inboxEntries = new List<string>(inboxSet);
                            s_InboxGroups[group] = inboxEntries;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write-only. The value is read each time a notification or alarm is built, so set it
        /// before those calls.
        /// </summary>
        public static int IconId
        {
            set
            {
                s_IconId = value;
            }
        }

        public static void AddLocalNotification(DateTime time, string text, string sound = null, bool vibrate = false, string target = null, int badgeCounter = -1)
        {
            // AlarmManager with Rtc expects wall-clock milliseconds since the Unix epoch. The time
            // is converted to UTC first. Example: a time ten seconds after the epoch gives 10000.
            DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            double currentTime = Android.OS.SystemClock.ElapsedRealtime();

            var alarmManager = (Android.App.AlarmManager)s_Context.GetSystemService(Context.AlarmService);

            var javaClass = Java.Lang.Class.FromType(typeof(NotificationAlertService));

            var intent = new Android.Content.Intent(s_Context, javaClass);

            // The request code passed to GetService is always 0, so this unique data URI is what
            // keeps each alarm's PendingIntent separate. Without it, CancelCurrent would replace
            // the previous alarm.
            var id = Guid.NewGuid();
            intent.SetData(Android.Net.Uri.Parse("localnotification://" + id.ToString()));

            s_LocalNotifications.Add(id);

            intent.PutExtra("Text", text);
            intent.PutExtra("SmallIcon", s_IconId);
            intent.PutExtra("Title", s_ContentTitle);
            // Opens the start activity when the notification is tapped. It reaches the alert
            // service as a URI string in the ContentIntentUri extra.
            Intent startActivityIntent = new Intent(s_Context, s_ActivityType);

            if (!string.IsNullOrEmpty(target))
            {
                startActivityIntent.PutExtra("Target", target);
                Console.WriteLine("add target {0}", target);
            }

            // Negative values, including the default -1, leave out the Badge extra.
            if (badgeCounter >= 0)
            {
                intent.PutExtra("Badge", badgeCounter);
            }

            intent.PutExtra("ContentIntentUri", startActivityIntent.ToUri(IntentUriType.Scheme));

            if (!string.IsNullOrEmpty(sound))
            {
                intent.PutExtra("Sound", sound);
            }

            if (vibrate)
            {
                intent.PutExtra("Vibrate", true);
            }

            if (!string.IsNullOrEmpty(target))
            {
                intent.PutExtra("Target", target);
            }

            var pendingIntent = Android.App.PendingIntent.GetService(s_Context, 0, intent, Android.App.PendingIntentFlags.CancelCurrent);

            alarmManager.Set(Android.App.AlarmType.Rtc, (long)time.ToUniversalTime().Subtract(unixStart).TotalMilliseconds, pendingIntent);

            // Every known id is written again, replacing the stored set, so storage matches
            // s_LocalNotifications after each call.
            var preferences = s_Context.GetSharedPreferences("LocalNotifications", FileCreationMode.Private);

            if (preferences != null)
            {
                var idsArray = new String[s_LocalNotifications.Count];

                for (int i = 0; i < idsArray.Length; i++)
                {
                    idsArray[i] = s_LocalNotifications[i].ToString();
                }

                var editor = preferences.Edit();

                editor.PutStringSet("Ids", idsArray);

                editor.Commit();
            }
        }

        /// <summary>
        /// Any exception from the badge library is swallowed, so a failure never reaches the
        /// caller.
        /// </summary>
        public static void ResetBadgeCounter()
        {
            try
            {
                ShortcutBadger.SetBadge(s_Context, 0);
            }
            catch (System.Exception)
            {

            }
        }

        public static void CancelAllLocalNotifications()
        {
            // Does nothing until Init has stored a context.
            if (s_Context == null)
            {
                return;
            }

            var notificationManager = (Android.App.NotificationManager)s_Context.GetSystemService(Context.NotificationService);
            // Removes notifications already on screen; the loop below cancels pending alarms one
            // by one.
            notificationManager.CancelAll();

            var alarmManager = (Android.App.AlarmManager)s_Context.GetSystemService(Context.AlarmService);

            var javaClass = Java.Lang.Class.FromType(typeof(NotificationAlertService));

            var intent = new Android.Content.Intent(s_Context, javaClass);

            // One Intent is reused with only its data changed, because the data is what tells the
            // alarms apart. NoCreate returns null when no matching PendingIntent exists, so ids
            // whose alarm is already gone are skipped.
            foreach (var id in s_LocalNotifications)
            {
                intent.SetData(Android.Net.Uri.Parse("localnotification://" + id.ToString()));
                var pendingIntent = Android.App.PendingIntent.GetService(s_Context, 0, intent, Android.App.PendingIntentFlags.NoCreate);
                if (pendingIntent != null)
                {
                    alarmManager.Cancel(pendingIntent);
                }
            }

            var preferences = s_Context.GetSharedPreferences("LocalNotifications", FileCreationMode.Private);

            s_LocalNotifications.Clear();

            if (preferences != null)
            {
                var editor = preferences.Edit();

                editor.Remove("Ids");
                editor.Remove("InboxGroups");

                // The group names are read here, before s_InboxGroups is cleared at the end;
                // clearing first would leave the per-group keys of both storage forms behind.
                foreach (var group in s_InboxGroups.Keys)
                {
                    editor.Remove("Inbox/" + group);
                    editor.Remove("InboxEntries/" + group);
                }

                editor.Commit();
            }

            s_InboxGroups.Clear();
        }

        public static void RequestPushToken(PushTokenMethod callback)
        {
            // The callback is queued before registration starts, so a token that later arrives
            // through DispatchToken reaches it.
            lock (s_PushTokeRequests)
            {
                s_PushTokeRequests.Add(callback);
            }

            try
            {
                // Check device for Play Services APK.             
                Gcm.Client.GcmClient.CheckDevice(s_Context);
                Gcm.Client.GcmClient.CheckManifest(s_Context);
                // No token comes back from this call. It is delivered later through DispatchToken.
                Gcm.Client.GcmClient.Register(s_Context, GcmBroadcastReceiver.SENDER_IDS);
            }
            catch (Exception)
            {
                // If the device check, manifest check or registration throws, the caller gets an
                // immediate answer with no token.
                callback(PushTokenType.Unknown, null);
            }
        }

        internal static void DispatchToken(string token)
        {
            // With no current application, the token is dropped and the callbacks stay queued for
            // a later token.
            var app = SyraLin.Application.Application.Current;

            if (app != null)
            {
                app.ExecuteOnAppThread(() =>
                {
                    lock (s_PushTokeRequests)
                    {
                        // Each waiting callback gets the token once, then the queue is emptied. A
                        // callback therefore needs a new RequestPushToken call to receive a later
                        // token.
                        foreach (var cb in s_PushTokeRequests)
                        {
                            cb(PushTokenType.Google, token);
                        }

                        s_PushTokeRequests.Clear();
                    }
                }, false);
            }
        }


        public static void ShowPushNotification(Context context, string msg, string sound, bool vibrate, string target, int badgeCounter, string group, string style)
        {
            // When this flag is set, the whole call goes to ShowHnlPushNotification and none of
            // the steps below run.
            if (Frontend.Version.UseOldVersion)
            {
                ShowHnlPushNotification(context, msg, sound, vibrate, target, badgeCounter, group, style);
                return;
            }

            var builder = new Android.Support.V4.App.NotificationCompat.Builder(context);

            var message = msg;

            builder.SetContentTitle(s_ContentTitle).SetSmallIcon(s_IconId);

            // A null style becomes empty and falls to the plain-text layout; only "inbox" is
            // handled differently.
            var switchStyle = style ?? string.Empty;
            switch (switchStyle)
            {
                case "inbox":
                    CreateInboxNotification(builder, group, message);
                    break;
                default:
                    builder.SetContentText(message).SetAutoCancel(true);
                    break;
            }

            var now = DateTime.UtcNow;

            if (!string.IsNullOrEmpty(sound))
            {
                DateTime soundTime;
                // The same sound within 5000 ms of its last play is muted. Example: "ping" plays
                // at t=0 s and arrives again at t=3 s, so it is muted. A muted sound does not
                // update its time, so a third "ping" at t=5.5 s plays.
                if (s_SoundLastPlayed.TryGetValue(sound, out soundTime) && soundTime + new TimeSpan(0, 0, 0, 0, 5000) > now)
                {
                    sound = null;
                }
            }

            if (!string.IsNullOrEmpty(sound))
            {
                // "default" picks the system notification sound. Any other name is read as a raw
                // resource in the app's package.
                if (sound == "default")
                {
                    builder.SetSound(Android.Provider.Settings.System.DefaultNotificationUri);
                }
                else
                {
                    builder.SetSound(Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/raw/" + sound));
                }

                s_SoundLastPlayed[sound] = now;
            }

            // Vibration is throttled across all messages, not per sound, and needs more than 5
            // seconds since the last one. The pattern waits 0 ms, vibrates 200 ms, pauses 200 ms
            // and vibrates 200 ms again.
            if (vibrate && s_LastVibration + new TimeSpan(0, 0, 0, 0, 5000) < now)
            {
                builder.SetVibrate(new long[] { 0, 200, 200, 200 });
                s_LastVibration = now;
            }

            if (s_ActivityType != null)
            {
                // start target activity
                Intent ni = new Intent(context, s_ActivityType);
                ni.SetAction(Intent.ActionMain);
                ni.AddCategory(Intent.CategoryLauncher);
                // SingleTop stops a new instance from starting when the activity is already at the
                // top of the stack.
                ni.AddFlags(ActivityFlags.SingleTop | ActivityFlags.BroughtToFront);

                if (!string.IsNullOrEmpty(target))
                {
                    ni.PutExtra("Target", target);
                }

                // The request code is the CRC of the text, so messages with different text get
                // separate PendingIntents, each with its own Target. UpdateCurrent replaces the
                // extras of an earlier one that has the same code.
                var pi = Android.App.PendingIntent.GetActivity(context, (int)Crc32.FromString(message), ni, Android.App.PendingIntentFlags.UpdateCurrent);

                builder.SetContentIntent(pi);
            }

            var notification = builder.Build();
            var notificationManager = (Android.App.NotificationManager)context.GetSystemService(Context.NotificationService);

            // The id decides which notification gets replaced. With a group, every message updates
            // that group's single notification, which the inbox style depends on. Without a group,
            // only a message with identical text replaces an earlier one.
            int id = 0;
            if (string.IsNullOrEmpty(group))
            {
                id = (int)Crc32.FromString(message);
            }
            else
            {
                id = (int)Crc32.FromString(group);
            }

            notificationManager.Notify(id, notification);

            // A negative counter leaves the badge untouched, and badge errors are swallowed.
            if (badgeCounter >= 0)
            {
                try
                {
                    ShortcutBadger.SetBadge(s_Context, badgeCounter);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The older build's push: plain text only (no styles or groups), sound and vibration
        /// without throttling, one notification per message text.
        /// </summary>
        private static void ShowHnlPushNotification(Context context, string msg, string sound, bool vibrate, string target, int badgeCounter, string group, string style)
        {
            var builder = new Android.Support.V4.App.NotificationCompat.Builder(context);
            builder.SetContentTitle(s_ContentTitle).SetSmallIcon(s_IconId).SetContentText(msg).SetAutoCancel(true);

            if (sound == "default")
                builder.SetSound(Android.Provider.Settings.System.DefaultNotificationUri);
            else if (!string.IsNullOrEmpty(sound))
                builder.SetSound(Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/raw/" + sound));

            if (vibrate)
                builder.SetVibrate(new long[] { 0, 200, 200, 200 });

            if (s_ActivityType != null)
            {
                Intent ni = new Intent(context, s_ActivityType);
                ni.SetAction(Intent.ActionMain);
                ni.AddCategory(Intent.CategoryLauncher);
                ni.AddFlags(ActivityFlags.SingleTop | ActivityFlags.BroughtToFront);
                if (!string.IsNullOrEmpty(target))
                    ni.PutExtra("Target", target);
                builder.SetContentIntent(Android.App.PendingIntent.GetActivity(context, (int)Crc32.FromString(msg), ni, Android.App.PendingIntentFlags.UpdateCurrent));
            }

            var notificationManager = (Android.App.NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.Notify((int)Crc32.FromString(msg), builder.Build());

            if (badgeCounter >= 0)
            {
                try
                {
                    ShortcutBadger.SetBadge(s_Context, badgeCounter);
                }
                catch (Exception)
                {
                }
            }
        }

        internal static void DispatchPushCommand(string command)
        {
            // Only "remove_notifications" is handled; any other command is ignored. It clears
            // notifications on screen but leaves scheduled alarms and stored inbox groups, so a
            // group's next message shows its old lines again.
            switch (command)
            {
                case "remove_notifications":
                    if (s_Context != null)
                    {
                        try
                        {
                            var manager = (Android.App.NotificationManager)s_Context.GetSystemService(Android.Content.Context.NotificationService);
                            manager.CancelAll();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    break;
            }
        }

        private static void CreateInboxNotification(Android.Support.V4.App.NotificationCompat.Builder builder, string group, string content)
        {
            List<string> inboxEntries;
            // With no group, the entries go into a throwaway list, so the notification holds only
            // this message and nothing is saved.
            if (group == null)
            {
                inboxEntries = new List<string>();
            }
            else if (!s_InboxGroups.TryGetValue(group, out inboxEntries))
            {
                inboxEntries = new List<string>();
                s_InboxGroups.Add(group, inboxEntries);
            }

            inboxEntries.Add(content);

            var inboxStyle = new Android.Support.V4.App.NotificationCompat.InboxStyle();

            // Shows the newest s_MaxInboxEntries lines and counts the rest in the summary.
            // Example: with 7 entries, start is 2, entries 2 to 6 are shown and the summary reads
            // "+2". With 3 entries, start is 0 and there is no summary.
            int start = System.Math.Max(0, inboxEntries.Count - s_MaxInboxEntries);

            for (int i = start; i < inboxEntries.Count; ++i)
            {
                inboxStyle.AddLine(inboxEntries[i]);
            }

            if (inboxEntries.Count > s_MaxInboxEntries)
            {
                inboxStyle.SetSummaryText("+" + (inboxEntries.Count - s_MaxInboxEntries).ToString());
            }

            builder.SetContentText(content).SetAutoCancel(true);
            builder.SetStyle(inboxStyle);

            // Saves every group name plus this group's full list as JSON, which keeps order and
            // repeats for Init to restore. The list is never trimmed here.
            if (group != null)
            {
                var preferences = s_Context.GetSharedPreferences("LocalNotifications", FileCreationMode.Private);

                if (preferences != null)
                {
                    var groupsArray = new String[s_InboxGroups.Count];
                    s_InboxGroups.Keys.CopyTo(groupsArray, 0);

                    var editor = preferences.Edit();

                    editor.PutStringSet("InboxGroups", groupsArray);
                    editor.PutString("InboxEntries/" + group, Newtonsoft.Json.JsonConvert.SerializeObject(inboxEntries));

                    editor.Commit();
                }
            }
        }

        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            // Drops every waiting token callback, so no later DispatchToken calls any of them.
            lock (s_PushTokeRequests)
            {
                s_PushTokeRequests.Clear();
            }
        }
    }
}
