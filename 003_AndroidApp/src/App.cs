/*
 * Hosts an Android game in which App sets up notifications, crash reporting and the thread pool
 * once per process, and MainActivity picks which supported game version to run, keeps that choice
 * in shared preferences, builds a VersionControl for it and forwards each lifecycle, input, memory
 * and configuration callback to it next to the SDK hooks. MainActivity owns a CustomLayout root
 * holding a splash image and an optional progress bar, which SetProgress, SplashFadeOut,
 * ShowSplash and Restart change on the UI thread. While paused, a one-second timer keeps calling
 * the version's BackgroundTick until it reports no more work or the activity resumes. CustomLayout
 * sizes itself to the window's visible display frame once that frame stays the same across
 * measures, and reports the visible area above the edit box to an input callback on the app
 * thread.
 */
using System;
using System.Collections.Generic;

using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;

using SyraLin.Input;
using SyraLin.Application;
using SyraLin.Math;
using SyraLin.Notification;
using SyraLin.Storage;
using SyraLin.Config;
using SyraLin.Tracking;

using Com.Adjust.Sdk;
using Com.Chartboost.Sdk;
using Xamarin.Facebook;
using Xamarin.Facebook.AppEvents;
using Com.Helpshift;
using Java.Lang;

using Environment = System.Environment;

using Game;

namespace AndroidApp
{
	/// <summary>
	/// Process-wide setup runs here once, before any activity is created.
	/// </summary>
	[Application(Debuggable=false)]
	public class App : global::Android.App.Application
	{
		/// <summary>
		/// Xamarin.Android needs this constructor to wrap the Java-side Application object; it adds
		/// nothing of its own.
		/// </summary>
		public App(IntPtr javaReference, JniHandleOwnership transfer) 
			: base(javaReference, transfer) {
		
		}
	
		public override void OnCreate()
		{
			base.OnCreate ();
			
			// The app's label is read from the package manager so it can be handed to the
			// notification setup below.
			var appInfo = PackageManager.GetApplicationInfo(global::Android.App.Application.Context.PackageName, 0);
			string appName = this.PackageManager.GetApplicationLabel(appInfo);
			      
  			SyraLin.Notification.NotificationManager.Init( this, typeof(StartActivity), new string[] { Frontend.Global.c_SenderId }, appName );
			SyraLin.Notification.NotificationManager.IconId = Resource.Drawable.Icon;

			#region FacebookInit
			// The Facebook SDK starts only when an app id is set; the pause, resume and stop hooks
			// in MainActivity check the same constant.
			if( !string.IsNullOrEmpty( Frontend.Global.c_FBAppId ) )
			{
				Xamarin.Facebook.FacebookSdk.SdkInitialize( this ) ;
			}
	
			#endregion

			#region HockeyApp Init
			// Crash reporting needs both a nonzero build number and a key; MainActivity gates its
			// usage tracking calls in OnPause and OnResume on the same pair.
			if( Frontend.Version.Build != 0 && !string.IsNullOrEmpty( Frontend.Global.c_HockeyAppKey ) )
			{
				HockeyApp.CrashManager.Register( this, Frontend.Global.c_HockeyAppKey );
				
				HockeyApp.TraceWriter.Initialize();
				
				AndroidEnvironment.UnhandledExceptionRaiser += (object sender, RaiseThrowableEventArgs args) => {
					HockeyApp.TraceWriter.WriteTrace( args.Exception );						
					// Assume we handled the exception by send it to hockeyapp for further investigation
					args.Handled = true;
				};
				
				// AppDomain-level and unobserved task exceptions are only written as traces; these
				// two handlers mark nothing as handled.
				AppDomain.CurrentDomain.UnhandledException += (object sender, UnhandledExceptionEventArgs args) => {
					HockeyApp.TraceWriter.WriteTrace( args.ExceptionObject );
				};
				
				TaskScheduler.UnobservedTaskException += (object sender, UnobservedTaskExceptionEventArgs args) => {
					HockeyApp.TraceWriter.WriteTrace( args.Exception );
				};	
			}
			#endregion
			
			int iocp;
			int worker; 			
			// The first out value of GetMinThreads is the worker thread minimum, so the next line
			// doubles the worker minimum (4 becomes 8) and leaves the I/O completion minimum as it
			// was.
			ThreadPool.GetMinThreads( out iocp, out worker );
			ThreadPool.SetMinThreads( iocp*2, worker );
		}
	}

	/// <summary>
	/// The activity passes itself to VersionControl twice, once for each of the two interfaces it
	/// implements.
	/// </summary>
	public class MainActivity : Activity, IFullscreenVideoPlayer, IVersionHost
	{
		/// <summary>
		/// Key for the version that was last run; OnCreate reads it and may write it, and Restart
		/// always writes it.
		/// </summary>
		private const string c_LastBinayrVersionKey = "lastBinaryVersion";
	
		/// <summary>
		/// The native fmod libraries are loaded once, before the first MainActivity instance
		/// exists.
		/// </summary>
		static MainActivity()
		{
			Java.Lang.JavaSystem.LoadLibrary("fmod");
			Java.Lang.JavaSystem.LoadLibrary("fmodstudio");
		}
		
		private CustomLayout m_Layout;
		private ImageView m_Splash;
		private ProgressBar m_ProgressBar;
		/// <summary>
		/// Guarded by lock(this); it is non-null only while the activity is paused and the version
		/// still asks for background ticks.
		/// </summary>
		private System.Threading.Timer m_BackgroundTimer;
		/// <summary>
		/// Stays null between Restart destroying the old version and a successful switch, which is
		/// why every use checks it first.
		/// </summary>
		private VersionControl m_CurrentVersion;

		#region OnCreate
		/// <summary>
		/// Static, so a target survives activity re-creation; it is set from the "Target" intent
		/// extra, which may be null, and Navigate clears it after delivery.
		/// </summary>
		private static string s_NavigationTarget;

		protected override void OnCreate(Android.OS.Bundle bundle)
		{			
			base.OnCreate (bundle);
			
			s_NavigationTarget = this.Intent.GetStringExtra("Target");
		
#region Hocky App Init
			if( Frontend.Version.Build != 0 )
			{
				if( !string.IsNullOrEmpty ( Frontend.Global.c_HockeyAppKey ) )
				{					
					HockeyApp.UpdateManager.Register( this, Frontend.Global.c_HockeyAppKey );
				}
				if( !string.IsNullOrEmpty( Frontend.Global.c_XamarinInsightsAppKey ) )
				{
					Xamarin.Insights.Initialize( Frontend.Global.c_XamarinInsightsAppKey, this );
					Xamarin.Insights.HasPendingCrashReport += Insights_HasPendingCrashReport;
				}
			}
#endregion

#region Adjust Init	
			if( !string.IsNullOrEmpty( Frontend.Global.c_AdjustAppToken ) )
			{
				AdjustConfig config = new AdjustConfig( this, Frontend.Global.c_AdjustAppToken, "production" );
				Com.Adjust.Sdk.Adjust.OnCreate( config );
			}
#endregion

#region Chartboost Init
			if( !string.IsNullOrEmpty( Frontend.Global.c_ChartBoostAppId ) )
			{
				Chartboost.StartWithAppId( this, Frontend.Global.c_ChartBoostAppId, Frontend.Global.c_ChartBoostAppSignature );
			}
#endregion
			
#region Beldarex init
			Beldarex.Connect( this, Frontend.Global.c_BeldaRexAppId );
			Beldarex.SetGcmSender( Frontend.Global.c_SenderId );
#endregion
			
#region hs
			Helpshift.install( this.Application, Frontend.Global.c_HelpshiftAppKey, Frontend.Global.c_HelpshiftDomainName, Frontend.Global.c_HelpshiftAppId );
#endregion
		
	
#region Version Selection
			int[] versions = Frontend.VersionManager.GetSupportedVersions();
			// The newest supported version is the default, taken from the last entry of the list.
			int useVersion = versions[versions.Length-1];
			
			ISharedPreferences prefs = this.GetSharedPreferences( Frontend.Global.c_PreferencesKey, 0 );

			int lastBinaryVersion = prefs.GetInt( c_LastBinayrVersionKey, -1 );
			// A stored version is used only while it is still supported: with supported {3,4,5}, a
			// stored 4 gives 4, and a stored 2 or a missing key (-1) gives 5.
			if( lastBinaryVersion != -1 && Array.IndexOf( versions, lastBinaryVersion ) != -1 )
			{
				useVersion = lastBinaryVersion;
			}
			
			// Preferences are written only when the choice differs from what is stored.
			if( useVersion != lastBinaryVersion )
			{
				ISharedPreferencesEditor editor = prefs.Edit();
				
				editor.PutInt( c_LastBinayrVersionKey, useVersion );
				editor.Commit();
			}
#endregion			
	 
			// Passing true makes GetTotalMemory collect first, so the logged figure is the heap
			// size after a full collection.
			System.Console.WriteLine( "Mem init {0}", System.GC.GetTotalMemory(true) );
			
			// The result of SwitchToVersion is not checked here, so a VersionControl is always
			// created at launch.
			Frontend.VersionManager.SwitchToVersion( useVersion );
			
			//Load Game
			{
				m_CurrentVersion = new VersionControl( this, this );
			}
			
			SyraLin.Notification.NotificationManager.CancelAllLocalNotifications();
			
			#region UI Stuff
			
			// The layout and splash exist before the version's OnCreate runs, so RootGroup already
			// returns the layout by then.
			CreatePhase1();

			if( m_CurrentVersion != null )
			{
 				m_CurrentVersion.OnCreate();
 				// The target is delivered directly rather than through Navigate, so
 				// s_NavigationTarget keeps its value here.
 				if( s_NavigationTarget != null )
 				{
 					m_CurrentVersion.OnNavigate( s_NavigationTarget );
 				}
			}
			
			
#endregion
		
#region Game Events
			// Each launch with an Adjust token set tracks the event named by
			// c_AdjustAppToken_Install.
			if( !string.IsNullOrEmpty( Frontend.Global.c_AdjustAppToken ) )
			{
				var parameters = new Dictionary<string,string>();
				parameters.Add( "device_id", SystemConfiguration.DeviceId );
				
				if( !string.IsNullOrEmpty( Frontend.Global.c_AdjustAppToken ) )
				{
					AdjustEvent adjEvent = new AdjustEvent( Frontend.Global.c_AdjustAppToken_Install );
					Com.Adjust.Sdk.Adjust.TrackEvent( adjEvent );		
				}
			}
#endregion	
		}
#endregion
		
		#region Crash Listener
		/// <summary>
		/// On a startup crash the calling thread blocks until the pending reports are purged.
		/// </summary>
		private void Insights_HasPendingCrashReport ( object sender, bool isStartupCrash )
		{
			if (isStartupCrash) {
				Xamarin.Insights.PurgePendingCrashReports().Wait ();
			}
		}
		#endregion
		
		/// <summary>
		/// Builds the focusable root, applies the immersive flags by calling
		/// OnWindowFocusChanged(true) directly, adds the splash and only then makes the layout the
		/// content view.
		/// </summary>
		protected void CreatePhase1()
		{
			m_Layout = new CustomLayout( this.ApplicationContext, Window );
			m_Layout.Focusable = true;
			m_Layout.FocusableInTouchMode = true;			
			
			OnWindowFocusChanged( true );
			
			
			CreateSplash();
			
			SetContentView( m_Layout );
		}
		
		/// <summary>
		/// Does nothing while a splash exists, so ShowSplash and Restart can call it again without
		/// stacking images.
		/// </summary>
		protected void CreateSplash()
		{
			if( m_Splash != null )
			{
				return;
			}
			
			
			var displayDimensions = new DisplayMetrics();
			IWindowManager wm = GetSystemService( Context.WindowService ).JavaCast< IWindowManager >();
            var sdisplay = wm.DefaultDisplay;

            // From API 19 the real metrics include the system bar areas, so the splash covers the
            // whole physical screen; older versions get the usable area.
            if( (int)Build.VERSION.SdkInt >= 19 )
            {
				sdisplay.GetRealMetrics( displayDimensions );
			}
			else
			{
				sdisplay.GetMetrics( displayDimensions );
			}
			
			m_Splash = new ImageView( this.ApplicationContext );
			m_Splash.SetScaleType( ImageView.ScaleType.FitXy );
			
			
			var decodeOptions = new global::Android.Graphics.BitmapFactory.Options();
			
			decodeOptions.InSampleSize = 1;
			// With density scaling off, the resource decodes at its stored pixel size rather than
			// being scaled for the screen.
			decodeOptions.InScaled = false;
			decodeOptions.InDensity = 0;
			decodeOptions.InTargetDensity = 0;
			
			// Each OutOfMemoryError raises the sample size by one, so failures at 1 and 2 retry at
			// 3; if every size up to 32 fails, the view is still added without a bitmap.
			while( decodeOptions.InSampleSize <= 32 )
			{
				try
				{
					var bitmap = global::Android.Graphics.BitmapFactory.DecodeResource( Resources, Resource.Drawable.splash, decodeOptions );			
					m_Splash.SetImageBitmap( bitmap );
				}
				catch(OutOfMemoryError)
				{
					++decodeOptions.InSampleSize;
					continue;
				}
				break;
			}

			// Pinned top-left at the exact display size, inserted at index 0 and then raised to
			// the front.
			var params_ = new global::Android.Widget.FrameLayout.LayoutParams( displayDimensions.WidthPixels, displayDimensions.HeightPixels );
			params_.Gravity = global::Android.Views.GravityFlags.Left | global::Android.Views.GravityFlags.Top;
			
			m_Layout.AddView( m_Splash, 0, params_ );
			
			m_Splash.BringToFront();
			m_Layout.Invalidate();
			m_Layout.ForceLayout();
		}
		
		/// <summary>
		/// Immersive fullscreen flags are applied again each time the window regains focus; below
		/// API 19 nothing changes.
		/// </summary>
		public override void OnWindowFocusChanged (bool hasFocus)
		{
			base.OnWindowFocusChanged (hasFocus);
			
			if( (int)Build.VERSION.SdkInt >= 19 )
			{
				if(hasFocus)
				{
					var val = (int)SystemUiFlags.LayoutStable | (int)SystemUiFlags.LayoutHideNavigation |
							(int) SystemUiFlags.LayoutFullscreen | (int)SystemUiFlags.HideNavigation
							| (int)SystemUiFlags.Fullscreen | (int) SystemUiFlags.ImmersiveSticky;

					this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)val;
				}
			}
		}	
		
#region Pause Resume
		/// <summary>
		/// The version pauses first, then the SDK hooks run, and last the background timer starts,
		/// first firing at once and then every second.
		/// </summary>
		protected override void OnPause()
		{
			base.OnPause ();

			if( m_CurrentVersion != null )
			{
				m_CurrentVersion.OnPause();
			}
			
			if( Frontend.Version.Build != 0 && !string.IsNullOrEmpty( Frontend.Global.c_HockeyAppKey ) )
			{
				HockeyApp.Tracking.StopUsage( this );
			}
	
#region Facebook Pause Behaviour
			if( !string.IsNullOrEmpty( Frontend.Global.c_FBAppId ) )
			{
				AppEventsLogger.DeactivateApp( this, Frontend.Global.c_FBAppId );
			}			
#endregion

#region Adjust Pause Behaviour
			if( !string.IsNullOrEmpty( Frontend.Global.c_AdjustAppToken ) )
			{
				Com.Adjust.Sdk.Adjust.OnPause();		
			}
#endregion

#region Chartboost OnPause Behaviour
			if( !string.IsNullOrEmpty( Frontend.Global.c_ChartBoostAppId ) )
			{
				Chartboost.OnPause( this );			
			}
#endregion
			Chartboost.OnPause( this );	// Some banners need this to hide properly...
	
			lock( this )
			{
				m_BackgroundTimer = new System.Threading.Timer( BackgroundTick, null, 0, 1000 );
			}
		}
		
		/// <summary>
		/// Runs on a thread pool thread; it keeps ticking while the version's BackgroundTick
		/// returns true, and with no version the first tick stops the timer.
		/// </summary>
		private void BackgroundTick(object state)
		{
			// The whole tick holds the lock, so OnResume waits for a running tick to finish,
			// and a tick that starts after OnResume stopped the timer does nothing.
			lock( this )
			{
				if( m_BackgroundTimer == null )
				{
					return;
				}
				
				bool needsMore = false;
				if( m_CurrentVersion != null )
				{
					needsMore = m_CurrentVersion.BackgroundTick();
				}
				
				if( !needsMore )
				{
					m_BackgroundTimer.Dispose();
					m_BackgroundTimer = null;
				}
			}
		}
	
		/// <summary>
		/// A new intent replaces any pending target, with null if it has no "Target" extra, and
		/// delivers it before the base call.
		/// </summary>
		protected override void OnNewIntent ( Android.Content.Intent intent )
		{
			if( intent != null )
			{
				s_NavigationTarget = intent.GetStringExtra("Target");
				
				Navigate();
			}
	
			base.OnNewIntent (intent);
		}
		
		/// <summary>
		/// With no version yet the target stays pending; clearing it after delivery means each
		/// target is delivered once.
		/// </summary>
		protected void Navigate()
		{
			if( string.IsNullOrEmpty(s_NavigationTarget ) )
			{
				return;
			}
		
			if( m_CurrentVersion != null )
			{
				m_CurrentVersion.OnNavigate( s_NavigationTarget );
				s_NavigationTarget = null;
			}
		}
		
		protected override void OnResume()
		{
			// TickCount is in milliseconds, so the logged figure is how long the resume took.
			int start = Environment.TickCount;
			
			base.OnResume ();
			
			if( Frontend.Version.Build != 0 && !string.IsNullOrEmpty( Frontend.Global.c_HockeyAppKey ) )
			{
	    		// Registering again on each resume attaches the shared listener, which answers yes
	    		// to uploading crashes automatically.
	    		HockeyApp.CrashManager.Register( this, Frontend.Global.c_HockeyAppKey, HockyAppCrashListener.s_Instance );
				HockeyApp.Tracking.StartUsage( this );
			}
			
#region Facebook Resume Behaviour
			if( !string.IsNullOrEmpty( Frontend.Global.c_FBAppId ) )
			{
				AppEventsLogger.ActivateApp( this, Frontend.Global.c_FBAppId );
			}			
#endregion
			// Taking the lock makes a tick that is already running finish before the timer is
			// disposed.
			lock( this )
			{
				if( m_BackgroundTimer != null )
				{
					m_BackgroundTimer.Dispose();
					m_BackgroundTimer = null;
				}
			}
			
			
			// Passing 0 for both animations shows no transition when the activity returns.
			OverridePendingTransition( 0, 0 );

			
#region Adjust Resume Behaviour
			if( !string.IsNullOrEmpty( Frontend.Global.c_AdjustAppToken ) )
			{
				Com.Adjust.Sdk.Adjust.OnResume();
			}
#endregion
			
			if( m_CurrentVersion != null )
			{
				m_CurrentVersion.OnResume();
			}

			// ADjust needs tracking.OnResume even if isAnalyticsDisabled,
			// so we need to do this TWICE!!!
#region Adjust Resume Behaviour
			Com.Adjust.Sdk.Adjust.OnResume();
#endregion

#region Chartboost OnResume Behaviour
			if( !string.IsNullOrEmpty( Frontend.Global.c_ChartBoostAppId ) )
			{
				Chartboost.OnResume( this );			
			}
#endregion
			
			int stop = Environment.TickCount;
			
			System.Console.WriteLine( "End Resume {0}", stop-start );
		}

		/// <summary>
		/// Chartboost is torn down first, then the version, then the base activity.
		/// </summary>
		protected override void OnDestroy()
		{
#region Chartboost OnDestroy Behaviour
			if( !string.IsNullOrEmpty( Frontend.Global.c_ChartBoostAppId ) )
			{
				Chartboost.OnDestroy( this );			
			}
#endregion
		
			
			if( m_CurrentVersion != null )
			{
				m_CurrentVersion.OnDestroy();
			}
		
			base.OnDestroy ();
		}
		
		/// <summary>
		/// The version is told about start before the base call and the Beldarex and Chartboost
		/// hooks.
		/// </summary>
		protected override void OnStart()
		{
		
			if( m_CurrentVersion != null )
			{
				m_CurrentVersion.OnStart();
			}
		
			base.OnStart ();
#region Beldarex OnStart
			Beldarex.OnStart( this );
#endregion
			
#region Chartboost OnStart Behaviour
			if( !string.IsNullOrEmpty( Frontend.Global.c_ChartBoostAppId ) )
			{
				Chartboost.OnStart( this );			
			}
#endregion
		}
		
		/// <summary>
		/// The Facebook logger stops first, the version stops before the base call, and the SDK
		/// stop hooks run after it.
		/// </summary>
		protected override void OnStop()
		{
#region Facebook OnStop Behaviour
			if( !string.IsNullOrEmpty( Frontend.Global.c_FBAppId ) )
			{
				AppEventsLogger.OnContextStop();		
			}
#endregion

			
			if( m_CurrentVersion != null )
			{
				m_CurrentVersion.OnStop();
			}
		
			base.OnStop ();
			
#region Beldarex OnStop
			Beldarex.OnStop( this );
#endregion

#region Chartboost OnStop Behaviour
			if( !string.IsNullOrEmpty( Frontend.Global.c_ChartBoostAppId ) )
			{
				Chartboost.OnStop( this );			
			}
#endregion
		}
#endregion		
		
#region Input
		
		/// <summary>
		/// Results from activities started by this one go to the running version once the base call
		/// returns.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Result resultCode, Android.Content.Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);

			if( m_CurrentVersion != null )
			{
				m_CurrentVersion.OnActivityResult( requestCode, resultCode, data );
			}
		}
		
		
		/// <summary>
		/// Chartboost may consume back first, then the version; if neither does, the home screen
		/// opens as a new task, so the activity is not finished.
		/// </summary>
		public override void OnBackPressed ()
		{
#region Chartboost Back Behaviour
			if( !string.IsNullOrEmpty( Frontend.Global.c_ChartBoostAppId ) )
			{
				if( Chartboost.OnBackPressed() )
				{
					return;
				}
			}
#endregion
		
			if( m_CurrentVersion != null && m_CurrentVersion.OnBackPressed() )
			{
				return;
			}
			
			var i = new Android.Content.Intent( Android.Content.Intent.ActionMain );
			i.AddCategory( Android.Content.Intent.CategoryHome );
			i.SetFlags( Android.Content.ActivityFlags.NewTask );
			StartActivity( i );
		}
		
#endregion

		public override void OnLowMemory ()
		{
			base.OnLowMemory ();
			
			System.Console.WriteLine( "Low Memory before {0}", System.GC.GetTotalMemory(false) );
			// A forced, blocking collection of all generations runs between the two heap logs,
			// before the version hears of low memory.
			System.GC.Collect( System.GC.MaxGeneration, GCCollectionMode.Forced, true );
			System.Console.WriteLine( "Low Memory after {0}", System.GC.GetTotalMemory(false) );
			
			if( m_CurrentVersion != null )
			{
				m_CurrentVersion.OnLowMemory();
			}
		}
		
		/// <summary>
		/// While a splash exists it is resized with the larger side as width: a 1080x1920 reading
		/// becomes 1920x1080.
		/// </summary>
		public override void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged (newConfig);
			
			if( m_Splash != null )
			{	
				var displayDimensions = new DisplayMetrics();
				
				IWindowManager wm = GetSystemService( Context.WindowService ).JavaCast< IWindowManager >();
            	var display = wm.DefaultDisplay;
				
				if( (int)Build.VERSION.SdkInt >= 19 )
				{
					display.GetRealMetrics( displayDimensions );
				}
				else
				{
					display.GetMetrics( displayDimensions );
				}
				
				int w = displayDimensions.WidthPixels;
				int h = displayDimensions.HeightPixels;
				
				if( h > w )
				{
					int t = h;
					h = w;
					w = t;
				}
				
				var params_ = new global::Android.Widget.FrameLayout.LayoutParams( w, h );
				params_.Gravity = global::Android.Views.GravityFlags.Left | global::Android.Views.GravityFlags.Top;
		
				m_Splash.LayoutParameters = params_;
			}
			
			if( m_CurrentVersion != null )
	    	{
	    		m_CurrentVersion.OnConfigurationChanged( newConfig );
	    	}
		}
		
		public ViewGroup RootGroup { get { return m_Layout; } }
		
		/// <summary>
		/// A negative value removes the bar; values from 0 to 1 are scaled onto a maximum of
		/// 100000, so 0.25 sets 25000.
		/// </summary>
		public void SetProgress( float value )
		{
			RunOnUiThread( 
				delegate {
					
					if( value < 0 )
					{
						if( m_ProgressBar != null )
						{
							m_Layout.RemoveView( m_ProgressBar );
							m_ProgressBar.Dispose();
							m_ProgressBar = null;
						}
					}
					else
					{
						// A bar is created only while the splash is shown, 20 pixels tall along
						// the bottom with 50-pixel side margins.
						if( m_ProgressBar == null && m_Splash != null )
						{
							m_ProgressBar = new ProgressBar( this.ApplicationContext, null, Android.Resource.Attribute.ProgressBarStyleHorizontal );
							m_ProgressBar.Max = (int)(100000.0f);
							
							var params_ = new global::Android.Widget.FrameLayout.LayoutParams( ViewGroup.LayoutParams.MatchParent, 20 );
							params_.Gravity = global::Android.Views.GravityFlags.CenterHorizontal | global::Android.Views.GravityFlags.Bottom;

							params_.BottomMargin = 10;
							params_.LeftMargin = 50;
							params_.RightMargin = 50;
	
							m_Layout.AddView( m_ProgressBar, params_ );
						}
						
						if( m_ProgressBar != null )
						{
							m_ProgressBar.Progress = (int)((100000.0f) * value );
						}
					}
				});
		}
	
		/// <summary>
		/// Clears the window background, drops the progress bar, and fades the splash from opaque
		/// to clear over fadeoutTime milliseconds before removing it; 0 or less removes it at once.
		/// </summary>
		public void SplashFadeOut( int fadeoutTime = 0  )
		{
			RunOnUiThread( 
				delegate {
					Window.SetBackgroundDrawable( null );
					
					if( m_ProgressBar != null )
					{
						m_Layout.RemoveView( m_ProgressBar );
						m_ProgressBar.Dispose();
						m_ProgressBar = null;
					}
					
					if( m_Splash != null )
					{
						if( fadeoutTime > 0 )
						{
							var anim = new global::Android.Views.Animations.AlphaAnimation( 1f, 0f );
							
							anim.Duration = fadeoutTime;
							
							anim.AnimationEnd += ( object sender, Android.Views.Animations.Animation.AnimationEndEventArgs e ) => {
								m_Layout.RemoveView( m_Splash );
								m_Splash.Dispose();
								m_Splash = null;
							};
							
							m_Splash.StartAnimation( anim );
						}
						else
						{
							m_Layout.RemoveView( m_Splash );
							m_Splash.Dispose();
							m_Splash = null;
						}
					}
				});	
		}
		
		/// <summary>
		/// Posts CreateSplash to the UI thread, so calling this while a splash is shown changes
		/// nothing.
		/// </summary>
		public void ShowSplash()
		{
			RunOnUiThread( 
				delegate {
					CreateSplash();					
				});
		}
		
		/// <summary>
		/// Returns false for an unsupported version; otherwise it stores the version so later
		/// launches use it and returns true before the posted swap has run.
		/// </summary>
		public bool Restart( int version )
		{
			int[] versions = Frontend.VersionManager.GetSupportedVersions();
			if( Array.IndexOf( versions, version ) == -1 )
			{
				return false;
			}
			
			int useVersion = version;
			
			//Set And Store Last Binary
			ISharedPreferences prefs = this.GetSharedPreferences( Frontend.Global.c_PreferencesKey, 0 );
			
			ISharedPreferencesEditor editor = prefs.Edit();
				
			editor.PutInt( c_LastBinayrVersionKey, useVersion );
			editor.Commit();
		
			RunOnUiThread( 
				delegate {
					// The splash covers the screen while the old version stops and is destroyed,
					// and a new one is created only if the switch succeeds, then gets OnCreate and
					// OnStart.
					CreateSplash();
		
					if( m_CurrentVersion != null )
			       	{
			       		m_CurrentVersion.OnStop();
			       		m_CurrentVersion.OnDestroy();
			       		
			       		m_CurrentVersion = null;
			       	}
			       	
		    		if( Frontend.VersionManager.SwitchToVersion( useVersion ) )
					{
						m_CurrentVersion = new VersionControl( this, this );
					}
					
    				SyraLin.Notification.NotificationManager.CancelAllLocalNotifications();	
					 
					if( m_CurrentVersion != null )
			       	{
			       		m_CurrentVersion.OnCreate();
			       		m_CurrentVersion.OnStart();
			       	}
				});
				
			return true;
		}
		
		/// <summary>
		/// A null result from Manager.GetUri means nothing plays; otherwise VideoActivity starts
		/// with the resolved path in the "videoUri" extra and no transition.
		/// </summary>
		void IFullscreenVideoPlayer.PlayVideo ( string path )
		{
			path = Manager.GetUri( path );
			if( path == null )
			{
				return;
			}
			
			RunOnUiThread( 
				delegate {
					var intent = new global::Android.Content.Intent( this.ApplicationContext, typeof( VideoActivity ) );
					intent.PutExtra( "videoUri", path );
					StartActivity( intent );
					
					OverridePendingTransition( 0, 0 );
				});
		}
	}

	public class HockyAppCrashListener : HockeyApp.CrashManagerListener
	{
		/// <summary>
		/// One shared listener, passed to the crash manager on every resume.
		/// </summary>
		public static HockyAppCrashListener s_Instance = new HockyAppCrashListener();
		
		public override bool ShouldAutoUploadCrashes ()
		{
			return true;
		}
	}
	
	/// <summary>
	/// Root frame that fits itself to the window's visible display frame and reports the usable
	/// area to an input callback.
	/// </summary>
	public class CustomLayout : FrameLayout
	{
		/// <summary>
		/// Counts how many rechecks in a row found the visible frame unchanged.
		/// </summary>
		private int m_VisRectEqualCounter;
		private Android.Graphics.Rect m_visRectCurrent = new Android.Graphics.Rect();
		
		private Window m_Window;
		
		public CustomLayout( global::Android.Content.Context context, Window win ) : base(context) 
		{
			m_Window = win;
		}
	
	#region IInputResult Changed 
		/// <summary>
		/// Both fields are set from outside and read in OnLayout; the height is taken off the
		/// bottom of the reported area.
		/// </summary>
		private IInputResult m_EditResultCallback;
		
		public IInputResult EditResultCallback
		{
			set { m_EditResultCallback = value; }
		}
		
		private int m_EditBoxHeight;
		
		public int EditBoxHeight
		{
			set { m_EditBoxHeight = value; }
		}
	#endregion
	
		/// <summary>
		/// An unchanged frame measures the layout to exactly that size and starts rechecks 100 ms
		/// later; a changed frame measures it at 1x1 and asks for another layout 100 ms later, so
		/// the full size is used only once two measures agree, as when a keyboard shrinks the
		/// frame.
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var visRect = new Android.Graphics.Rect();
			m_Window.DecorView.GetWindowVisibleDisplayFrame( visRect );

			if( visRect.Equals( m_visRectCurrent ) )
			{
				widthMeasureSpec = MeasureSpec.MakeMeasureSpec( visRect.Width(), MeasureSpecMode.Exactly );
				heightMeasureSpec = MeasureSpec.MakeMeasureSpec( visRect.Height(), MeasureSpecMode.Exactly );
				
				Handler.PostDelayed( delegate {
						m_VisRectEqualCounter = 0;
			
						RecheckVisRect();
					}, 100);
			}
			else
			{
				m_VisRectEqualCounter = 0;
				widthMeasureSpec = MeasureSpec.MakeMeasureSpec( 1, MeasureSpecMode.Exactly );
				heightMeasureSpec = MeasureSpec.MakeMeasureSpec( 1, MeasureSpecMode.Exactly );
				
				Handler.PostDelayed( delegate {
						this.RequestLayout();
					}, 100);
			}
			
			m_visRectCurrent = visRect;
		
			base.OnMeasure (widthMeasureSpec, heightMeasureSpec);
		}
		
		/// <summary>
		/// After the reset to 0 the counter runs 1 to 5, so an unchanged frame is checked five
		/// times, 100 ms apart; any change asks for a new layout.
		/// </summary>
		private void RecheckVisRect()
		{
			var visRect = new Android.Graphics.Rect();
			m_Window.DecorView.GetWindowVisibleDisplayFrame( visRect );
		
			if( visRect.Equals( m_visRectCurrent ) )
			{
				var widthMeasureSpec = MeasureSpec.MakeMeasureSpec( visRect.Width(), MeasureSpecMode.Exactly );
				var heightMeasureSpec = MeasureSpec.MakeMeasureSpec( visRect.Height(), MeasureSpecMode.Exactly );
				
				if( ++m_VisRectEqualCounter < 5 )
				{
					Handler.PostDelayed( delegate {
								RecheckVisRect();
						}, 100);
				}
			}
			else
			{
				Handler.PostDelayed( delegate {
						this.RequestLayout();
					}, 100);
			}
		}
		
		/// <summary>
		/// Reports the area from (l,t) to (r, b minus EditBoxHeight) on the app thread; with b=1080
		/// and a height of 80 the bottom is 1000.
		/// </summary>
		protected override void OnLayout (bool changed, int l, int t, int r, int b)
		{
			base.OnLayout (changed, l, t, r, b);
			
			// A local copy is used, so the posted delegate keeps the callback that was set when
			// this layout ran.
			var callback = m_EditResultCallback;
			var rect = new BoundingRect( new Vector2( l, t ), new Vector2( r, b-m_EditBoxHeight ) );
			
			if( callback != null )
			{
				SyraLin.Application.Application.Current.ExecuteOnAppThread( delegate {
						callback.OnVisibleAreaChanged( rect );
					});
			}
			
			// Immersive fullscreen flags are applied again 500 ms after each layout.
			Handler.PostDelayed( delegate {
					if( (int)Build.VERSION.SdkInt >= 19 )
					{
						var val = (int)SystemUiFlags.LayoutStable | (int)SystemUiFlags.LayoutHideNavigation |
								(int) SystemUiFlags.LayoutFullscreen | (int)SystemUiFlags.HideNavigation
								| (int)SystemUiFlags.Fullscreen | (int) SystemUiFlags.ImmersiveSticky;
	
						m_Window.DecorView.SystemUiVisibility = (StatusBarVisibility)val;
					}
				}, 500 );
		}
	}
}
