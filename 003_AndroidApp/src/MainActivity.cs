using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace AndroidApp
{
	public class StartActivity : Activity
	{
		protected AlertDialog m_ErrorDialog;

		protected SystemStatus m_ErrorStatus;

		protected bool m_Started = false;

		private string m_NavigationTarget;
		
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// Null when the launching intent carries no target; then nothing is forwarded.
			m_NavigationTarget = this.Intent.GetStringExtra("Target");
			
			//
			// Run this after we finish the onCreate procedure.
			//
			using (var handler = new Handler(Looper.MainLooper)) {
				// Posting to the main looper defers the first check until OnCreate has returned.
				handler.Post(() => {
					Run();
				});
			}
		}

		/////////////////////////////////////////////////////////////////////////////
		//
		// Run startup procedure repeatedly until
		// 1. Success - starts up the next activity and exits this one.
		// 2. Fatal failure - resupply the app.
		//
		protected void Run()
		{
			// Both the delayed retry and the dialog's Retry button call Run, so this guard stops a
			// second launch of the game screen once one has started.
			if (m_Started || IsFinishing) {
				return;
			}
			
			SystemStatus status = CheckSystemStatus();

			//
			// Start the main activity if everything is fine.
			//
			if (status == SystemStatus.OK) {
				StartGameActivity();
				return;
			}
			
			//
			// Otherwise show an error message and retry in a sec.
			//
			ShowError(status);

			// The retry loop keeps polling every 1000 ms while the dialog stays up; ShowError
			// skips a status already on screen, so polling does not stack dialogs.
			using (var handler = new Handler(Looper.MainLooper)) {
				handler.PostDelayed(() => {
					Run();
				}, 1000);
			}
		}

		/////////////////////////////////////////////////////////////////////////////
		//
		// Run a systems check and report any missing files, or inaccessible systems.
		//
		protected SystemStatus CheckSystemStatus()
		{
			// check the available "free" disk space.
			string path = GetConfigFolder();

			if (path == null) {
				// No config folder to check -> something's fishy.
				return SystemStatus.NoConfigFolder;
			}

			long freeSpace = SyraLin.Storage.LocalStorageProvider.GetFreeSpace(path);
			Console.WriteLine("System check free memory {0} {1}", freeSpace, path);
			
			// The threshold is exclusive: exactly 1048576 bytes free (1 MB) still reports
			// DiskFull, so at least one byte more is needed.
			if (freeSpace <= 1024 * 1024) {
				return SystemStatus.DiskFull;
			}

			return SystemStatus.OK;
		}

		/////////////////////////////////////////////////////////////////////////////
		//
		// Start the game activity and shutdown.
		//
		protected void StartGameActivity()
		{
			// Set before anything else so any retry already queued returns at once.
			m_Started = true;

			if (m_ErrorDialog != null) {
				m_ErrorDialog.Dismiss();
			}
			Intent intent = new Intent(this.ApplicationContext, typeof(MainActivity));
			
			// store next target
			if (m_NavigationTarget != null) {
				intent.PutExtra("Target", m_NavigationTarget);
			}
			
			StartActivity(intent);
			// Passing 0, 0 suppresses the switch animation; Finish removes this screen from the
			// back stack.
			OverridePendingTransition(0, 0);
			Finish();
		}

		/////////////////////////////////////////////////////////////////////////////
		//
		// Failure, show an error message.
		//
		protected void ShowError(SystemStatus status)
		{
			if (m_ErrorDialog != null) {
				// Same status means the dialog already says the right thing; a different status
				// replaces it rather than adding a second one.
				if (m_ErrorStatus == status) {
					// do not repeat the error.
					return;
				} else {
					m_ErrorDialog.Dismiss();
					m_ErrorDialog = null;
				}
			}

			m_ErrorStatus = status;

			//
			// Generate and show the error message.
			//
			string title = "Error";
			// Statuses without a custom text fall back to the enum name.
			string message = status.ToString();
			string solveIt = "Retry";

			if (status == SystemStatus.DiskFull) {
				message = "Low storage space.\nPlease clear at least 1 MB to continue.";
			}

			AlertDialog.Builder alert = new AlertDialog.Builder(this);
			alert.SetTitle(title);
			alert.SetMessage(message);
			alert.SetNeutralButton(solveIt, new EventHandler<DialogClickEventArgs>(OnRetry));
			alert.SetIcon(Resource.Drawable.error);
			
			m_ErrorDialog = alert.Create();
			m_ErrorDialog.Show();
		}

		/////////////////////////////////////////////////////////////////////////////
		//
		// Re-run the test.
		//
		protected void OnRetry(object sender, DialogClickEventArgs args)
		{
			// Clearing the field lets the Run that follows show a fresh dialog if the check still
			// fails.
			m_ErrorDialog.Dismiss();
			m_ErrorDialog = null;
			Run();
		}

		/// <summary>
		/// Gets the config folder.
		/// - external storage (top level directory) if available
		/// - external storage public documents directory (available for SDK >= 19)
		/// - external storage (apps private directory)
		/// - internal storage (apps private directory)
		/// </summary>
		/// <returns>The config folder.</returns>
		protected string GetConfigFolder()
		{
			// Slots are tried in order 0..3; a slot left null (source missing, or SDK below 19 for
			// slot 1) is skipped, and if none qualifies the result is null.
			string[] paths = new string[4];

			Java.IO.File nextPath = global::Android.OS.Environment.ExternalStorageDirectory;
			if (nextPath != null) {
				paths[0] = nextPath.Path;
			}

			if ((int)global::Android.OS.Build.VERSION.SdkInt >= 19) {
				nextPath = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDocuments);
				if (nextPath != null) {
					paths[1] = nextPath.Path;
				}
			}

			nextPath = GetExternalFilesDir(null);
			if (nextPath != null) {
				paths[2] = nextPath.Path;
			}

			nextPath = FilesDir;
			if (nextPath != null) {
				paths[3] = nextPath.Path;
			}

			string chosenPath = null;
			foreach (string nextCheck in paths) {
				try {
					if (nextCheck == null) {
						continue;
					}

					System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(nextCheck);

					// A folder counts only if it exists and lacks the ReadOnly attribute; any
					// exception skips just that candidate, so the first usable entry in array
					// order wins.
					if (!info.Exists || (info.Attributes & System.IO.FileAttributes.ReadOnly) != 0) {
						continue;
					}

					chosenPath = nextCheck;
				} catch (Exception) {
					continue;
				}
				break;
			}

			return chosenPath;
		}

		//////////////////////////////////////////////////////////////////
		/// SystemStatus
		/// 
		/// Possible system statuses.
		protected enum SystemStatus {
			OK,
			Fail,
			NoConfigFolder,
			DiskFull
		}
	}

	[Activity(Label = "Wotan"
	          , Icon = "@drawable/icon"
	          , HardwareAccelerated = false
	          , ConfigurationChanges = ConfigChanges.KeyboardHidden
	          | ConfigChanges.Orientation
	          | ConfigChanges.ScreenLayout
	          | ConfigChanges.ScreenSize
	          , LaunchMode = LaunchMode.SingleInstance
	          , Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen")]
	public class VideoActivity : Activity
	{
		//
		// Reference to the layout view.
		//
		private RelativeLayout m_Layout;

		//
		// On create starts the activity - note "bundle" is of no importance here.
		//
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			OverridePendingTransition(0, 0);
			
			// Application context, not the activity, is used to build the view and layout.
			VideoView vidView = new FSVideoView(this.ApplicationContext);

			Display display = WindowManager.DefaultDisplay;

			m_Layout = new RelativeLayout(this.ApplicationContext);
			RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(-1, -1);
			layoutParams.AlignWithParent = true;

			m_Layout.AddView(vidView, layoutParams);
			
			SetContentView(m_Layout);
			
			//
			// Attempt to play the requested video
			//
			string videoUri = null;
			if (this.Intent.Extras != null) {
				videoUri = Intent.Extras.GetString("videoUri");
			}

			// With no URI the screen closes at once without an animation.
			if (string.IsNullOrEmpty(videoUri)) {
				// finish immediately if no uri specified
				this.Finish();
				OverridePendingTransition(0, 0);
				return;
			}

			vidView.SetVideoURI(Android.Net.Uri.Parse(videoUri));
			// The screen closes itself when playback ends.
			vidView.Completion += (sender, e) => {
				this.Finish();
				OverridePendingTransition(0, 0);
			};
			vidView.Start();
		}

		protected override void OnResume()
		{
			base.OnResume();
			OverridePendingTransition(0, 0);
		}
	}

	public class FSVideoView : VideoView
	{
		public FSVideoView(Context context) : base(context) {}

		/// <summary>
		/// Takes the full size offered by the parent for both axes, so the video fills the screen
		/// instead of keeping its aspect ratio.
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int size = MeasureSpec.GetSize (widthMeasureSpec);
			int height = MeasureSpec.GetSize (heightMeasureSpec);
			SetMeasuredDimension (size, height);
		}
	}
}
