/*
 * Provides sign-in, leaderboards and achievements on top of one Google API client, built when the
 * main activity is created, connected on start and disconnected on stop. Connection failures that
 * have a resolution are stored and resolved through an activity started on a registered result
 * slot, but only when the user asked to log in or auto-login is on. The result then reconnects or
 * fetches the token. Once connected, a thread-pool work item fetches the account name, an OAuth
 * token and the display name, and the AutoLogin flag is saved in shared preferences, so later
 * launches resolve failures by themselves.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Gms.Auth;
using Android.Gms.Common.Apis;
using Android.Gms.Ads.Identifier;
using Android.Gms.Common;
using Android.Gms.Games;
using Android.OS;
using SyraLin.Application;

namespace SyraLin.Identity
{
	/// <summary>
	/// Google play games identity provider 
	/// </summary>
    public class GooglePlayGames : Java.Lang.Object, IIdentityProvider, ILeaderboardProvider, IAchievementsProvider, 
										   IGoogleApiClientConnectionCallbacks, IGoogleApiClientOnConnectionFailedListener, 
		                                   IGooglePlayServicesClientOnConnectionFailedListener
    {
        /// <summary>
        /// Created in CreateActivity, so it exists only after the application's OnCreate event has
        /// fired.
        /// </summary>
        IGoogleApiClient m_Gac;
        /// <summary>
        /// Request code from RegisterActivityResultHandler; auth recovery and connection resolution
        /// both launch their activities with it.
        /// </summary>
        protected int m_ActivityResultSlot;
        /// <summary>
        /// True while a resolution or auth-recovery activity is open; it blocks starting another
        /// one and makes Status report Connecting.
        /// </summary>
        protected bool m_ResolutionIntentInProgress;
        /// <summary>
        /// Set by Login, and cleared on connect, on a cancelled result and by Logout; with
        /// m_Autologin it decides whether OnConnectionFailed starts a resolution.
        /// </summary>
        protected bool m_ActiveConnectRequest;
		/// <summary>
		/// Last failure that has a resolution, kept until Login or OnConnectionFailed resolves it.
		/// </summary>
		ConnectionResult m_ConnectionResult;
        /// <summary>
        /// Mirrors the AutoLogin shared preference: set on every successful connect, cleared by
        /// Logout or a cancelled result.
        /// </summary>
        bool m_Autologin;

        string m_Token;
        string m_ID;
        string m_Name = string.Empty;

        /// <summary>
        /// The client is built only from the OnCreate handler subscribed here, so an instance must
        /// exist before that event fires.
        /// </summary>
        public GooglePlayGames()
        {
            Application.Application.Current.OnCreate += CreateActivity;
		    Application.Application.Current.OnStart += StartActivity;
		    Application.Application.Current.OnStop += StopActivity;			
            m_ActivityResultSlot = Application.Application.Current.RegisterActivityResultHandler 
                                       (ActivityResult);
        }
            
        #region IIdentityProvider implementation
        public IdentityType Type { get { return IdentityType.GooglePlayGames; } }
        public string PlayerDisplayName { get { return m_Name; } }

        public string Token { get { return m_Token; } }

        public string ID { get { return m_ID; } }
		/// <summary>
		/// Checked in order: a connect in progress, a pending resolution or login request, no
		/// connection, then a missing token. Connected without a token still reads as Connecting,
		/// because the token is fetched on a worker after OnConnected.
		/// </summary>
		public Status Status
		{
			get 
            {
                if(m_Gac.IsConnecting) return Status.Connecting;
                if(m_ResolutionIntentInProgress || m_ActiveConnectRequest) return Status.Connecting;
                if(!m_Gac.IsConnected) return Identity.Status.LoggedOut;
                if(m_Token == null) return Status.Connecting;
                if(!m_Gac.IsConnected) return Identity.Status.LoggedOut;
                return Status.LoggedIn;
			}
		}
		/// <summary>
		/// Returns true in every case; the outcome arrives later through the callbacks. A stored
		/// failure is resolved first, then Connect is called unless one is already running.
		/// </summary>
		public bool Login()
		{
            if(m_Gac.IsConnected) 
                return true;

            m_ActiveConnectRequest = true;

            if(m_ConnectionResult != null)
            {
                // connect current result if we have one
                ResolveConnectionResult ();
            }

            if(!m_Gac.IsConnecting)
            {
                // connect if connect is off
                m_Gac.Connect();
            }

			return true;
		}
        /// <summary>
        /// Saves AutoLogin as false first, so later failures are no longer resolved automatically,
        /// then signs out and reconnects the client.
        /// </summary>
        public bool Logout()
        {
            m_Autologin = false;
            var prefs = SyraLin.Application.Application.Current.MainActivity.GetSharedPreferences("GooglePlayGames", FileCreationMode.Private);
            if(prefs != null)
            {
                var editor = prefs.Edit();
                editor.PutBoolean("AutoLogin", m_Autologin);
                editor.Commit();
            }
            if(m_Gac.IsConnected)
            {
                // After this reconnect, m_ActiveConnectRequest and m_Autologin are false, so a
                // failure is stored but shows no resolution UI.
                GamesClass.SignOut(m_Gac);
                m_Gac.Disconnect ();
                m_Gac.Connect ();
            }
            m_ActiveConnectRequest = false;
            return true;
        }
		public void ShowLoginUI()
		{
            Login ();
			return;
		}
        #endregion


        #region Helpers
        /// <summary>
        /// Sets m_ID to the account name and requests an OAuth token for it, returning null on IO,
        /// auth or any other error. A recoverable auth error instead opens the recovery activity on
        /// the UI thread and returns null; ActivityResult fetches the token again if that comes
        /// back Ok while connected.
        /// </summary>
        protected string GetIdentityToken()
        {
            string token = null;

            try{
                m_ID = Android.Gms.Games.GamesClass.GetCurrentAccountName (m_Gac);
                token = Android.Gms.Auth.GoogleAuthUtil.GetToken (SyraLin.Application.Application.Current.MainActivity, m_ID, "oauth2:https://www.googleapis.com/auth/games");
            } 
            catch(Java.IO.IOException ) 
            { 
                //failed
                return null;
            }
            catch(UserRecoverableAuthException e)
    		{
    		    token = null;
    		    m_ResolutionIntentInProgress = true;
    		    var activity = SyraLin.Application.Application.Current.MainActivity;
    		    activity.RunOnUiThread(() => activity.StartActivityForResult(e.Intent, m_ActivityResultSlot));
    		}
            catch(GoogleAuthException) 
            { 
                return null;
            }
            catch(System.Exception)
            {
                return null;
            }
            return token;
        }
        /// <summary>
        /// Returns the current player's display name, or null when there is no player or any
        /// exception is thrown.
        /// </summary>
        protected string GetName()
        {
            try{
                var player = Android.Gms.Games.GamesClass.Players.GetCurrentPlayer (m_Gac);
                if(player != null)
                {
                    return player.DisplayName;
                }
            } 
            catch(Java.IO.IOException) 
            { 
                //failed
                return null;
            }
            catch(UserRecoverableAuthException)
            {
                return null;
            }
            catch(GoogleAuthException) 
            { 
                return null;
            }
            catch(System.Exception)
            {
                return null;
            }
            return null;
        }
        #endregion

        #region ILeaderboardProvider implementation
        /// <summary>
        /// Any exception from the submit call is ignored and the score is dropped.
        /// </summary>
        public void UpdateScore (string leaderboardId, long value)
        {
            try{
                Android.Gms.Games.GamesClass.Leaderboards.SubmitScore (m_Gac, leaderboardId, value); 
            }
            catch(System.Exception)
            {
            }
        }
        /// <summary>
        /// Does nothing when not connected; the intent is started with a fixed request code, not
        /// m_ActivityResultSlot.
        /// </summary>
        public void Show (string leaderboardId)
        {
            if(!m_Gac.IsConnected)
                return;
            var intent = Android.Gms.Games.GamesClass.Leaderboards.GetLeaderboardIntent (m_Gac, leaderboardId);
            SyraLin.Application.Application.Current.MainActivity.StartActivityForResult(intent, 9000);
        }
        #endregion


        #region IAchievementsProvider implementation
        void IAchievementsProvider.Show()
        {
            if(!m_Gac.IsConnected)
                return;
            var intent = Android.Gms.Games.GamesClass.Achievements.GetAchievementsIntent (m_Gac);
            SyraLin.Application.Application.Current.MainActivity.StartActivityForResult(intent, 9000);
        }
        void IAchievementsProvider.Unlock(string id)
        {
            try
            {
                if(!m_Gac.IsConnected)
                    return;
                Android.Gms.Games.GamesClass.Achievements.Unlock (m_Gac, id);
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Only step is sent, narrowed to int; max is not used.
        /// </summary>
        void IAchievementsProvider.ReportProgress(string id, long step, long max)
        {
            try
            {
                if(!m_Gac.IsConnected)
                    return;
                Android.Gms.Games.GamesClass.Achievements.SetSteps(m_Gac, id, (int)step);
            }
            catch (System.Exception)
            {
            }
        }
        #endregion


        /// <summary>
        /// Loads the saved AutoLogin value, keeping the current one when the key is missing. It
        /// builds the client with the Games API and scope and registers this object for connect and
        /// failure callbacks.
        /// </summary>
        protected void CreateActivity()
        {
            var prefs = SyraLin.Application.Application.Current.MainActivity.GetSharedPreferences("GooglePlayGames", FileCreationMode.Private);
            if(prefs != null)
            {
                m_Autologin = prefs.GetBoolean("AutoLogin", m_Autologin);
            }

            var mGAC = new GoogleApiClientBuilder(SyraLin.Application.Application.Current.MainActivity)
                                                .AddConnectionCallbacks(this)
                                                .AddOnConnectionFailedListener(this)
                                                .AddApi(GamesClass.Api)
                                                .AddScope(GamesClass.ScopeGames)
                                                .Build();
            m_Gac = mGAC;
        }
        /// <summary>
        /// Connecting on every start is what drives auto-login: a failure with a resolution is
        /// acted on only if AutoLogin was saved as true.
        /// </summary>
        protected void StartActivity()
        {
            if(m_Gac != null)
                m_Gac.Connect(); 
        }
        protected void StopActivity()
        {
            if(m_Gac != null && m_Gac.IsConnected)
            {
                m_Gac.Disconnect();
            }
        }

        /// <summary>
        /// Guarded by m_ResolutionIntentInProgress so only one resolution runs at a time. The
        /// stored result is taken and cleared before launching, so a later failure can store a new
        /// one. If sending fails, the flag is reset and the client reconnects to get a fresh
        /// result.
        /// </summary>
        protected void ResolveConnectionResult()
        {
            if (!m_ResolutionIntentInProgress)
            {
                try
                {
                    m_ResolutionIntentInProgress = true;
                    var connectionResult = m_ConnectionResult;
                    m_ConnectionResult = null;
                    SyraLin.Application.Application.Current.MainActivity.StartIntentSenderForResult(connectionResult.Resolution.IntentSender, 
                                            m_ActivityResultSlot, 
                                            null, 0, 0, 0);
                }
                catch (Android.Content.IntentSender.SendIntentException)
                {
                    // The intent was canceled before it was sent. Return to the default
                    // state and attempt to connect to get an updated ConnectionResult.
                    m_ResolutionIntentInProgress = false;
                    m_Gac.Connect ();
                }
            }
        }
        

        /// <summary>
        /// A cancel also saves AutoLogin as false, so failures are not resolved automatically until
        /// the next successful connect. On Ok the client reconnects when idle, or, if it is already
        /// connected without a token, fetches the token on a worker, as after auth recovery. Any
        /// other code is logged.
        /// </summary>
        protected void ActivityResult(Android.App.Result resultCode, Intent data)
        {
            // If the user cancelled the flow, then go to the default state and
            // don't reconnect. They can initiate a new connection via user
            // action (such as tapping the Sign In button).
            if (resultCode == Result.Canceled)
            {
                    m_ActiveConnectRequest = false;
                    m_Autologin = false;
                    var prefs = SyraLin.Application.Application.Current.MainActivity.GetSharedPreferences("GooglePlayGames", FileCreationMode.Private);
                    if(prefs != null)
                    {
                        var editor = prefs.Edit();
                        editor.PutBoolean("AutoLogin", m_Autologin);
                        editor.Commit();
                    }
            }

            // Reset this flag so we can attempt to resolve the next connection result.
            m_ResolutionIntentInProgress = false;

            if (resultCode == Result.Ok)
            {
                // If we're resolving an error, we want to try connecting again
                // so we can get the next result from onConnectionFailed.
                if (!m_Gac.IsConnecting && !m_Gac.IsConnected)
                {
                    m_Gac.Connect();
                }
                else if (m_Gac.IsConnected && m_Token == null)
                {
                    ThreadPool.UnsafeQueueUserWorkItem(delegate { m_Token = GetIdentityToken (); }, null);
                }
            }
            else
            {
                System.Console.WriteLine("GPG Error {0}", (int)resultCode);
            }

            
        }
        
        
        #region IGoogleApiClientConnectionCallbacks implementation
        /// <summary>
        /// Sets auto-login and saves it, then fetches the account name, token and display name on a
        /// thread-pool worker; Status stays Connecting until m_Token is set there.
        /// </summary>
        void IGoogleApiClientConnectionCallbacks.OnConnected (Bundle connectionHint)
        {
            // The Google API Client is now connected. It is safe to make your
            // authenticated API calls. We do not need to login
            // the user. In order to make authenticated API calls, it is required that
            // the user has already given this application permission to access their data.
            m_Autologin = true;
            m_ActiveConnectRequest = false;

            var prefs = SyraLin.Application.Application.Current.MainActivity.GetSharedPreferences("GooglePlayGames", FileCreationMode.Private);
            if(prefs != null)
            {
                var editor = prefs.Edit();
                editor.PutBoolean("AutoLogin", m_Autologin);
                editor.Commit();
            }
            ThreadPool.UnsafeQueueUserWorkItem(delegate 
                {
                                                                        
                     m_Token = GetIdentityToken ();
                     m_Name = GetName ();
                     System.Console.WriteLine("GPG connected {0}", m_Name);

                }, null);
        }

        void IGoogleApiClientConnectionCallbacks.OnConnectionSuspended (int cause)
        {
            
        }
        #endregion

        #region IGoogleApiClientOnConnectionFailedListener implementation
        /// <summary>
        /// Ignored while a resolution is open. Failures without a resolution are not stored. Those
        /// with one are stored and resolved at once only when a login was requested or auto-login
        /// is on; otherwise they wait for the next Login.
        /// </summary>
        public void OnConnectionFailed (ConnectionResult result)
        {
            if (!m_ResolutionIntentInProgress)
            {
                if (result.HasResolution)
                {
                    m_ConnectionResult = result;

                    if(m_ActiveConnectRequest || m_Autologin)
                        ResolveConnectionResult (); 
                }
            } 
        }
#endregion
    }
}
