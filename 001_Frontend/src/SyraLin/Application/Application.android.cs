using System;
using System.Collections.Generic;
using System.Threading;

using Android.App;
using Android.Opengl;
using Android.Content;
using Android.Net;

using SyraLin.Base;
using SyraLin.Display;

namespace SyraLin.Application {
	/// <summary>
	/// Base class for game. Wrapper class for Android.App.Application. Every game should
	/// derive from this
	/// </summary>
	public abstract class Application: IDisposable {
		public delegate void Create();
		public delegate void Start();
		public delegate void Stop();
		public delegate void ActivityResult(Result resultCode, Intent data);

        /// <summary>
        /// Holds the most recently constructed instance; Current returns it.
        /// </summary>
        private static Application sApplication = null;
        internal GLSurfaceView m_SurfaceView = null;

		public Application(){
            sApplication = this;
		}
		
		~Application(){
			Console.WriteLine("->> Application Destructor called <<-");
		}
		
		public virtual void Dispose(){
			// Drops pending normal tasks; paused tasks stay queued.
			lock( m_AppActions ){
				m_AppActions.Clear();
			}
		}
		
		public abstract void BeginInit( IDevice device );
		
		public virtual bool BackgroundTick( bool force ){
			return false;
		}

		public virtual float GetInitProgress(){
			return 1.0f;
		}
		
		public virtual void EndInit(){
		}
		
		public abstract void BeforeFirstFrame( ISwapChain swapChain );
		
		public abstract void NextFrame( ISwapChain swapChain, IDeviceContext context );
		
		public virtual void Pause(){
		}
		
		public virtual void Resume(){
		}

        public virtual void InitAudio()
        {
            // do nothing
        }

        /// <summary>
        /// Executes all required commands. Must be executed on App-Render Thread!
        /// </summary>
        public void ExecuteAppActions( bool paused ){
            // The outer lock keeps two callers from draining at once, so tasks run one at a time
            // in queue order; each queue lock is held only for the dequeue, so a task may enqueue
            // more work without deadlock.
            lock( m_AppActionExecute ){
				// execute paused tasks first
				Action task = null;
				while(true){
					lock( m_AppActionsPaused ){
						if( m_AppActionsPaused.Count == 0 ) break;
						task = m_AppActionsPaused.Dequeue();
					}
					// A task enqueued during this loop also runs in this pass, so a task that
					// always re-enqueues itself keeps the loop from ending.
					task();
				}
				
				// execute normal tasks if not paused
				if( paused == false ){
					while(true){
						lock( m_AppActions ){
							if( m_AppActions.Count == 0 ) break;
							task = m_AppActions.Dequeue();
						}
						task();
					}
				}
			}
		}
		
		
		/// <summary>
		/// Executes action on app thread. If paused is set to true it will run
		/// only when app is paused
		/// </summary>
		public virtual void ExecuteOnAppThread( Action callback , bool paused = false ){
			if( paused ){
                lock (m_AppActionsPaused) { m_AppActionsPaused.Enqueue(callback); }
			} else {
                lock (m_AppActions) { m_AppActions.Enqueue(callback); }
			}
		}
		
		/// <summary>
        /// Executes the action on a deferred base. The passed callback shouldn't rely on the current
        /// game state, but should contain variables that will still be set even after a few frames.
		/// </summary>
		public void DeferredExecuteOnAppThread( Action callback , bool paused = false ){
			if( paused ){
                lock (m_AppActionsPaused) { m_AppActionsPaused.Enqueue(callback); }
			} else {
                lock (m_AppActions) { m_AppActions.Enqueue(callback); }
			}
		}
		
		public static Application Current {
			get { return sApplication; }
		}
		
		public event Create OnCreate;
		public event Start OnStart;
		public event Stop OnStop;

		public static void SetMainActivity( Activity value ){
            s_MainActivity = value;
		}

		public static Activity GetMainActivity(){
			return s_MainActivity;
		}

        public Activity MainActivity
        {
            get { return s_MainActivity; }
        }
		
		public void ActivityOnCreate(){
			if( OnCreate != null ) OnCreate();
		}
		public void ActivityOnStart(){
			if( OnStart != null ) OnStart();
		}
		public void ActivityOnStop(){
			if( OnStop != null ) OnStop();
		}

		public void ActivityOnActivityResult(int requestCode, Result resultCode, Intent data){
			// Request codes are 1-based slot numbers from RegisterActivityResultHandler; zero,
			// negative or unknown codes are ignored.
			if( requestCode < 1 || requestCode > m_ActivityResultHandler.Count ) return;
			if( m_ActivityResultHandler[requestCode-1] != null ){
				m_ActivityResultHandler[requestCode-1].Invoke( resultCode, data );
			}
		}

		/// <summary>
		/// Reuses the first null slot before growing the list, so the returned code stays stable
		/// for its slot. Example: with slots [A, null, C], a new handler takes slot 2 and returns
		/// 2.
		/// </summary>
		public int RegisterActivityResultHandler( ActivityResult handler ){
			for( int i=0; i<m_ActivityResultHandler.Count; ++i ){
				if( m_ActivityResultHandler[i] == null ){
					m_ActivityResultHandler[i] = handler;
					return i+1;
				}
			}
			m_ActivityResultHandler.Add( handler );
			// After the append, Count equals the new 1-based index.
			return m_ActivityResultHandler.Count;
		}

		public bool CanOpenUrl(string url){
		    try{
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
		        // Any exception from parsing or resolving counts as not openable rather than
		        // reaching the caller.
		        return intent.ResolveActivity(MainActivity.PackageManager) != null;
		    } catch(Exception){
		        return false; // url may be invalid
		    }
		}

		public void OpenUrl(string url, Action<bool>result = null){
            // The intent is resolved and started on the UI thread; the result callback is then
            // queued back to the app thread, so it runs only on a later ExecuteAppActions call
            // that is not paused.
            MainActivity.RunOnUiThread(() => {
                bool started = false;
                try {
                    Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                    if (intent.ResolveActivity(MainActivity.PackageManager) != null) {
                        MainActivity.StartActivity(intent);
                        started = true;
                    }
                }catch(Exception){}

                if( result != null ){
                    ExecuteOnAppThread( () => { result.Invoke(started); } );
                }
            });
		}
		
		/// <summary>
		/// Indicates whether the app shall be silent and set no volumes (yet)
		/// </summary>
		public bool ShouldBeSilent {
			get { return false; }
		}
		
		/// <summary>
		/// Whether an activity was launched as an overlay, i.e. user can use other apps while this is running
		/// </summary>
        public bool HasOverlay { get { return m_HasOverlay; } }

		[MergerCustomReset]
		internal static void Reset(){
		}
		
		public void Hide(){
			// Does nothing until SetMainActivity has been called.
			if( s_MainActivity != null ){
				s_MainActivity.MoveTaskToBack(true);
			}
		}
		
        private object m_AppActionExecute = new object();
        private Queue<Action> m_AppActions = new Queue<Action>();
        private Queue<Action> m_AppActionsPaused = new Queue<Action>();
        private List<ActivityResult> m_ActivityResultHandler = new List<ActivityResult>();

        internal static Activity s_MainActivity = null;
        protected bool m_HasOverlay = false;
	}
}
