/*
 * Connects the Android activity lifecycle to the engine and the frontend application. The
 * constructor binds services, and OnCreate builds the application and defers CreatePhase2, which
 * creates the GL device, swap chain and input sources. When the swap chain is ready, a preload
 * handler drives splash progress until init finishes and the minimum splash time has passed; then
 * the normal handler runs frames, and a reset handler takes over after a device reset. Large
 * screens get half resolution unless the device or GPU qualifies for HD, and the same size logic
 * runs again when the display size changes. Exceptions during frames are reported and the host is
 * asked to restart, unless the same crash repeats.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Threading;

using Android.Runtime;

using SyraLin.Display;

using Console = SyraLin.Diagnostic.DebugManager;

namespace Game
{
    public class VersionControl : Frontend.IVersionControl
    {
        /// <summary>
        /// Set from the application's answer when pausing and after each background tick. While it
        /// is false, BackgroundTick queues nothing.
        /// </summary>
        private bool m_NeedsBackgroundTick;

        /// <summary>
        /// Minimum splash time in milliseconds, measured from m_StartTime. The preload handler will
        /// not leave the splash before it has passed, and InitApplication can skip the preload
        /// handler only when it is 0.
        /// </summary>
        private int m_ForceSplashTime = 2000;
        private int m_SplashFadeOutTime = 300;
        private int m_StartTime;

        private SyraLin.Display.SwapChainDescription scDescription = new SyraLin.Display.SwapChainDescription();
        /// <summary>
        /// Input coordinates are scaled by these to match the surface: 0.5 when CheckUpscale chose
        /// half resolution, otherwise 1.0.
        /// </summary>
        private float m_InputScaleX = 1.0f, m_InputScaleY = 1.0f;

        private Android.Util.DisplayMetrics m_DisplayMetrics = null;

        private SyraLin.Display.IDevice m_Device = null;
        private SyraLin.Display.ISwapChain m_SwapChain = null;
        private SyraLin.Input.Android.Touch m_Touch = null;
        private SyraLin.Input.Android.Keyboard m_Keyboard = null;

        private Frontend.Application m_Application = null;
        private string m_StartNavigation = null;
        /// <summary>
        /// True until SwapChainOnReady finds that the device or GPU qualifies for HD. While it is
        /// true, large screens get half resolution.
        /// </summary>
        private bool m_CheckUpscale;

        private Android.App.Activity m_Activity = null;
        private IVersionHost m_Host;

        private Timer m_RunCheckTimer;
        private volatile bool m_IsActive = false;
        private DateTime m_LastFrame;
        /// <summary>
        /// Thread that last ran a frame handler; cleared when the activity pauses or is destroyed.
        /// </summary>
        private volatile Thread m_RenderThread;

        private bool m_UseCrashTrap = true;

        /// <summary>
        /// Static, so it survives a new VersionControl created by a restart and lets TrapCrash
        /// recognise the same crash happening again.
        /// </summary>
        private static Exception m_LastException;

        private List<string> m_HDDevices = new List<string>();
        private List<string> m_HDGpus = new List<string>();

        /// <summary>
        /// Reads two embedded text resources with one device name or GPU string per line;
        /// CheckDisableUpscale matches entries exactly. Any failure is swallowed, such as a missing
        /// resource making the StreamReader constructor throw. That leaves the lists empty or
        /// partly filled, so HD then depends only on the GPU prefix rules.
        /// </summary>
        private void LoadHDWhiteList()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                using (var stream = new StreamReader(assembly.GetManifestResourceStream("Game.Data.HDDeviceWhiteList.txt")))
                {
                    while (true)
                    {
                        string line = stream.ReadLine();
                        if (line == null) break;

                        m_HDDevices.Add(line);
                    }
                }

                using (var stream = new StreamReader(assembly.GetManifestResourceStream("Game.Data.HDGpuWhiteList.txt")))
                {
                    while (true)
                    {
                        string line = stream.ReadLine();
                        if (line == null) break;

                        m_HDGpus.Add(line);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Binds the engine to the activity before anything runs: the engine's main activity, the
        /// config containers (Frontend.Application reads them in its constructor), the system
        /// information, billing and downloads, and the HD lists. Starts the splash clock.
        /// </summary>
        public VersionControl(Android.App.Activity _activity, IVersionHost _host)
        {
            m_Activity = _activity;
            m_Host = _host;
            m_StartTime = Environment.TickCount;

            SyraLin.Application.Application.SetMainActivity(m_Activity);
            Frontend.Application.InitConfig();
            SyraLin.Config.SystemConfiguration.SetAndroidContext(m_Activity);
            SyraLin.IAP.IAPManager.Init(m_Activity);
            SyraLin.Network.DownloadManager2.SetActivity(m_Activity);

            // Large screens start halved; a device or GPU on the HD lists gets full resolution
            // once the GL device is known (SwapChainOnReady).
            LoadHDWhiteList();
            m_CheckUpscale = true;
        }

        public void OnCreate()
        {
            m_DisplayMetrics = new Android.Util.DisplayMetrics();
            var windowManager = m_Activity.GetSystemService(Android.Content.Context.WindowService).JavaCast<Android.Views.IWindowManager>();
            var display = windowManager.DefaultDisplay;
            // From SDK 19 the real metrics are used, which include the area taken by system bars,
            // so the surface size covers the whole display.
            if ((int) Android.OS.Build.VERSION.SdkInt >= 19)
            {
                display.GetRealMetrics(m_DisplayMetrics);
            }
            else
            {
                display.GetMetrics(m_DisplayMetrics);
            }

            // The application is created only once per instance. A navigation requested through
            // OnNavigate before it existed is applied right after creation.
            if (m_Application == null)
            {
                // Leaves one core free when there are at least three: 8 cores give 7 job workers
                // and 4 give 3, while 1 or 2 cores give 1.
                int numCores = Environment.ProcessorCount;
                SyraLin.Job.Manager.Init(numCores < 3 ? 1 : numCores - 1);

                m_Application = new Frontend.Application();
                m_Application.SetVersionControl(this);
                m_Application.ActivityOnCreate();
                if (m_StartNavigation != null)
                {
                    m_Application.Navigate(m_StartNavigation);
                    m_StartNavigation = null;
                }
            }

            // RunOnUiThread called from a pool thread posts CreatePhase2 to the UI thread's queue,
            // so it runs after OnCreate returns rather than inside it.
            ThreadPool.UnsafeQueueUserWorkItem(state => { m_Activity.RunOnUiThread(CreatePhase2); }, null);

            m_IsActive = true;
        }

        protected void CreatePhase2()
        {
            // The first call creates the device and swap chain. A later call with a surviving
            // device only re-attaches the handlers and resets the device, whose reset events are
            // handled by DeviceBeforeReset and DeviceAfterReset.
            if (m_Device == null)
            {
                var adapter = Main.PrimaryAdapter;
                m_Device = adapter.CreateDevice();
                scDescription.Parent = m_Activity;
                scDescription.AutoResize = true;
                int width = m_DisplayMetrics.WidthPixels;
                int height = m_DisplayMetrics.HeightPixels;
                // The surface is always sized landscape: metrics of 1080x2340 become 2340x1080.
                if (height > width)
                {
                    int tmpHeight = height;
                    height = width;
                    width = tmpHeight;
                }
                scDescription.Width = width;
                scDescription.Height = height;

                // Example: a 2560x1440 screen with ForceHD off gets a 1280x720 surface and input
                // scale 0.5, so a touch at x 2000 reaches the game as 1000.
                if (CheckUpscale(width, height, (int)Math.Min(m_DisplayMetrics.Xdpi, m_DisplayMetrics.Ydpi)))
                {
                    scDescription.Width = width / 2;
                    scDescription.Height = height / 2;
                    m_InputScaleX = 0.5f;
                    m_InputScaleY = 0.5f;
                }
                m_SwapChain = m_Device.CreateSwapChain(scDescription);
                m_SwapChain.OnReady += SwapChainOnReady;
                m_Device.OnAfterReset += DeviceAfterReset;
                m_Device.OnBeforeReset += DeviceBeforeReset;
            }
            else
            {
                m_SwapChain.OnReady += SwapChainOnReady;
                m_Device.OnAfterReset += DeviceAfterReset;
                m_Device.OnBeforeReset += DeviceBeforeReset;
                scDescription.Parent = m_Activity;
                m_Device.Reset();
            }

            var layoutParams = new Android.Widget.FrameLayout.LayoutParams(m_DisplayMetrics.WidthPixels, m_DisplayMetrics.HeightPixels);
            layoutParams.Gravity = Android.Views.GravityFlags.Top | Android.Views.GravityFlags.Left;
            // Inserted at index 0 so the GL view sits below the root group's other children.
            m_Host.RootGroup.AddView((Android.Views.View)m_SwapChain.DisplayControl, 0, layoutParams);

            // Touch and keyboard are bound to the display control with the current input scale;
            // OnConfigurationChanged later changes it through SetScale.
            m_Touch = new SyraLin.Input.Android.Touch(m_SwapChain.DisplayControl, m_Activity.ApplicationContext, m_InputScaleX, m_InputScaleY);
            m_Keyboard = new SyraLin.Input.Android.Keyboard(m_SwapChain.DisplayControl, m_Activity.ApplicationContext, m_Host.RootGroup, m_InputScaleX, m_InputScaleY);

            SyraLin.Input.InputManager.AddSource(m_Touch);
            SyraLin.Input.InputManager.AddSource(m_Keyboard);
        }

        /// <summary>
        /// Stops the GL view's rendering, resets the swap chain brightness to 1.0 and pauses the
        /// application. The application's BackgroundTick answer decides whether BackgroundTick
        /// keeps working while paused.
        /// </summary>
        public void OnPause()
        {
            m_IsActive = false;
            m_RenderThread = null;

            if (m_SwapChain != null)
            {
                var ctrl = m_SwapChain.DisplayControl as Android.Opengl.GLSurfaceView;
                ctrl.OnPause();

                m_SwapChain.SetBrightness(1.0f);
            }

            if (m_Application != null)
            {
                m_Application.Pause();

                m_NeedsBackgroundTick = m_Application.BackgroundTick(false);
            }
        }

        public void OnResume()
        {
            m_LastFrame = DateTime.UtcNow;
            m_IsActive = true;

            if (m_SwapChain != null)
            {
                var ctrl = m_SwapChain.DisplayControl as Android.Opengl.GLSurfaceView;
                ctrl.OnResume();
            }

            if (m_Application != null)
                m_Application.Resume();
        }

        /// <summary>
        /// Tears down in this order: the view leaves the root group, and the application is
        /// disposed while the swap chain still exists. The swap chain then loses its update handler
        /// before it is disposed, and the device handlers are detached; input sources are removed
        /// last.
        /// </summary>
        public void OnDestroy()
        {
            if (m_RunCheckTimer != null)
            {
                m_RunCheckTimer.Dispose();
                m_RunCheckTimer = null;
            }

            m_IsActive = false;
            m_RenderThread = null;

            if (m_SwapChain != null)
                m_Host.RootGroup.RemoveView((Android.Views.View)m_SwapChain.DisplayControl);
                
            if (m_Application != null)
            {
                m_Application.Dispose();
                m_Application = null;
            }

            if (m_SwapChain != null)
            {
                m_SwapChain.OnReady -= SwapChainOnReady;
				m_SwapChain.SetUpdateHandler(null);
				m_SwapChain.Dispose();
                m_SwapChain = null;
            }

            if (m_Device != null)
            {
                m_Device.OnAfterReset -= DeviceAfterReset;
                m_Device.OnBeforeReset -= DeviceBeforeReset;
                m_Device = null;
            }

            SyraLin.Input.InputManager.RemoveAllSources();
        }

        public void OnStart()
        {
            if (m_Application != null)
            {
                m_Application.ActivityOnStart();
            }
        }

        public void OnStop()
        {
            if (m_Application != null)
            {
                m_Application.ActivityOnStop();
            }
        }

        public bool OnBackPressed()
        {
            // Back is turned into keyboard events with key code 0x08 so the game handles it in
            // its input loop: the release (read by the back button controller and the views) and
            // the press (read by the news view); returning true always consumes it.
            SyraLin.Input.InputManager.AddEvent(new SyraLin.Input.Event(SyraLin.Input.InputType.Keyboard, (int)SyraLin.Input.KeyboardEvent.Up, 0f, 0f, 0f, 0x08, Android.OS.SystemClock.UptimeMillis()));
            SyraLin.Input.InputManager.AddEvent(new SyraLin.Input.Event(SyraLin.Input.InputType.Keyboard, 2, 0f, 0f, 0f, 0x08, Android.OS.SystemClock.UptimeMillis()));
            return true;
        }

        public void OnLowMemory()
        {

        }

        /// <summary>
        /// Returns true only when a tick was queued onto the GL view's thread. The queued action
        /// runs pending application actions with true and stores the application's new answer, so
        /// ticks continue only while the application keeps asking for them.
        /// </summary>
        public bool BackgroundTick()
        {
            if (!m_NeedsBackgroundTick)
                return false;

            bool result = false;
            if (m_SwapChain != null)
            {
                var ctrl = m_SwapChain.DisplayControl as Android.Opengl.GLSurfaceView;
                if (ctrl != null)
                {
                    result = true;

                    ctrl.QueueEvent(() =>
                    { 
                        if (m_Application != null)
                        {
                            m_Application.ExecuteAppActions(true);
                            m_NeedsBackgroundTick = m_Application.BackgroundTick(false);
                        }
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Before OnCreate has built the application, the target is stored. A later call overwrites
        /// it, so only the last target is navigated to.
        /// </summary>
        public void OnNavigate(string target)
        {
            if (m_Application != null)
            {
                m_Application.Navigate(target);
            }
            else
            {
                m_StartNavigation = target;
            }
        }

        public void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
            if (m_Application != null)
            {
                m_Application.ActivityOnActivityResult(requestCode, resultCode, data);
            }
        }

        /// <summary>
        /// Also called from SwapChainOnReady with null after m_DisplayMetrics was cleared, which
        /// forces the size branch to run; newConfig itself is never read.
        /// </summary>
        public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            var displayMetrics = new Android.Util.DisplayMetrics();
            var windowManager = m_Activity.GetSystemService(Android.Content.Context.WindowService).JavaCast<Android.Views.IWindowManager>();
            var display = windowManager.DefaultDisplay;
            if ((int)Android.OS.Build.VERSION.SdkInt >= 19)
            {
                display.GetRealMetrics(displayMetrics);
            }
            else
            {
                display.GetMetrics(displayMetrics);
            }

            // Only do something if the screen changed
            if (m_DisplayMetrics == null || displayMetrics.WidthPixels != m_DisplayMetrics.WidthPixels || displayMetrics.HeightPixels != m_DisplayMetrics.HeightPixels)
            {
                m_DisplayMetrics = displayMetrics;
                int width = m_DisplayMetrics.WidthPixels;
                int height = m_DisplayMetrics.HeightPixels;
                // Same landscape swap as in CreatePhase2.
                if (height > width)
                {
                    int tmpHeight = height;
                    height = width;
                    width = tmpHeight;
                }

                var layoutParams = new Android.Widget.FrameLayout.LayoutParams(width, height);
                layoutParams.Gravity = Android.Views.GravityFlags.Top | Android.Views.GravityFlags.Left;

                // The input scale is updated before the surface is resized through the OpenGL ES 2
                // Android swap chain type. For example, once HD is allowed, a 2560x1440 screen
                // returns to full size with scale 1.0.
                if (m_SwapChain != null)
                {
                    var platformSwapChain = (SyraLin.Display.OpenGLES2.Android.SwapChain)m_SwapChain;
                    if (CheckUpscale(width, height, (int)Math.Min(m_DisplayMetrics.Xdpi, m_DisplayMetrics.Ydpi)))
                    {
                        scDescription.Width = width / 2;
                        scDescription.Height = height / 2;
                        m_InputScaleX = 0.5f;
                        m_InputScaleY = 0.5f;
                    }
                    else
                    {
                        scDescription.Width = width;
                        scDescription.Height = height;
                        m_InputScaleX = 1.0f;
                        m_InputScaleY = 1.0f;
                    }

                    m_Touch.SetScale(m_InputScaleX, m_InputScaleY);
                    m_Keyboard.SetScale(m_InputScaleX, m_InputScaleY);
                    platformSwapChain.SetNewSize(scDescription.Width, scDescription.Height);

                    // Posted to the UI thread because the view's layout parameters are changed
                    // there, while this method can also be reached from SwapChainOnReady.
                    m_Activity.RunOnUiThread(() => { ((Android.Views.View)m_SwapChain.DisplayControl).LayoutParameters = layoutParams; } );
                }
            }
        }

        /// <summary>
        /// Starts audio and initialisation on the device. If init is already complete and no
        /// minimum splash time is set, the first frame is prepared and the normal handler installed
        /// at once. Otherwise the preload handler polls progress every frame.
        /// </summary>
        private void InitApplication()
        {
            m_Application.InitAudio();
            m_Application.BeginInit(m_Device);
            var progress = m_Application.GetInitProgress();
            if (progress >= 1.0f && m_ForceSplashTime == 0)
            {
                m_Application.EndInit();
                m_Application.BeforeFirstFrame(m_SwapChain);
                m_SwapChain.SetUpdateHandler(OnUpdateSwapChain);
                m_Host.SplashFadeOut(m_SplashFadeOutTime);
            }
            else
            {
                m_Host.SetProgress(progress);
                m_SwapChain.SetUpdateHandler(OnUpdateSwapChainPreload);
            }
        }

        /// <summary>
        /// The HD check runs only once because m_CheckUpscale is cleared here. If the device or GPU
        /// qualifies, the size logic runs again with upscaling off, and the surface grows to full
        /// resolution unless eco mode still halves it.
        /// </summary>
        private void SwapChainOnReady(ISwapChain swapChain)
        {
            if (m_CheckUpscale && CheckDisableUpscale())
            {
                m_CheckUpscale = false;
                m_DisplayMetrics = null;
                OnConfigurationChanged(null);
            }

            // Set highest thread priority from java and native
            Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
            int tid = Android.OS.Process.MyTid();
            var prio = Android.OS.Process.GetThreadPriority(tid);
            Android.OS.Process.SetThreadPriority((Android.OS.ThreadPriority)(-20));
            prio = Android.OS.Process.GetThreadPriority(tid);

            InitApplication();
        }

        /// <summary>
        /// Normal per-frame handler: queued application actions run before the frame. With the
        /// crash trap on, an exception goes to TrapCrash instead of leaving the handler.
        /// </summary>
        private void OnUpdateSwapChain(ISwapChain swapChain, IDeviceContext context)
        {
            m_RenderThread = Thread.CurrentThread;

            if (m_UseCrashTrap)
            {
                try
                {
                    m_Application.ExecuteAppActions(false);
                    m_Application.NextFrame(swapChain, context);
                }
                catch (Exception e)
                {
                    TrapCrash(e);
                }
            }
            else
            {
                m_Application.ExecuteAppActions(false);
                m_Application.NextFrame(swapChain, context);
            }

            m_LastFrame = DateTime.UtcNow;
        }

        /// <summary>
        /// Example: at progress 0.5 the host shows 0.35. At 1.0 the bar stays at 0.7 until 2000 ms
        /// have passed since construction, then steps to 0.8, 0.9 and 1.0 around EndInit,
        /// BeforeFirstFrame and the first frame.
        /// </summary>
        private void OnUpdateSwapChainPreload(ISwapChain swapChain, IDeviceContext context)
        {
            m_RenderThread = Thread.CurrentThread;
            m_Application.ExecuteAppActions(false);

            float progress = m_Application.GetInitProgress();
            var gameTimer = Environment.TickCount - m_StartTime;
            m_Host.SetProgress(progress * 0.7f);                // Phase 2 covers 70% of the progress
            if (progress < 1.0f || gameTimer < m_ForceSplashTime)
                return;

            m_Application.EndInit();
            m_Host.SetProgress(0.8f);
            // The normal handler is set before this first frame, so the next callback runs frames
            // without the preload checks.
            m_SwapChain.SetUpdateHandler(OnUpdateSwapChain);
            m_Application.BeforeFirstFrame(swapChain);
            m_Host.SetProgress(0.9f);
            m_Application.NextFrame(swapChain, context);
            m_Host.SetProgress(1.0f);

            m_Host.SplashFadeOut(m_SplashFadeOutTime);
            m_LastFrame = DateTime.UtcNow;
        }

        /// <summary>
        /// Used after a device reset while init is incomplete. It shows raw progress without the
        /// 0.7 mapping or the minimum splash time, and switches to the normal handler once progress
        /// reaches 1.
        /// </summary>
        private void OnUpdateSwapChainReset(ISwapChain swapChain, IDeviceContext context)
        {
            m_RenderThread = Thread.CurrentThread;
            m_Application.ExecuteAppActions(false);

            float progress = m_Application.GetInitProgress();
            m_Host.SetProgress(progress);
            if (progress < 1.0f)
                return;

            m_SwapChain.SetUpdateHandler(OnUpdateSwapChain);

            m_Application.NextFrame(swapChain, context);

            m_Host.SplashFadeOut(m_SplashFadeOutTime);
            m_LastFrame = DateTime.UtcNow;
        }

        private void DeviceBeforeReset(IDevice device)
        {
            m_Host.ShowSplash();
        }

        /// <summary>
        /// After a reset, the splash stays up until init progress reaches 1; if it already has,
        /// frames go straight back to the normal handler.
        /// </summary>
        private void DeviceAfterReset(IDevice device)
        {
            float progress = m_Application.GetInitProgress();
            if (progress < 1.0f)
            {
                m_SwapChain.SetUpdateHandler(OnUpdateSwapChainReset);
                m_Host.SetProgress(progress);
            }
            else
            {
                m_SwapChain.SetUpdateHandler(OnUpdateSwapChain);
                m_Host.SplashFadeOut(m_SplashFadeOutTime);
            }
        }

        /// <summary>
        /// Passes the requested version to the host's Restart and returns its answer.
        /// </summary>
        public bool SwitchVersion(int targetVersion)
        {
            return m_Host.Restart(targetVersion);
        }

        /// <summary>
        /// The old version uses only the GPU rules, with an Adreno threshold of 330. Otherwise a
        /// whitelisted device name or exact GPU string qualifies, then Adreno 320 or higher and
        /// Mali-T 760 or higher. For example, 'Adreno (TM) 306' gives 306 and the surface stays
        /// halved.
        /// </summary>
        private bool CheckDisableUpscale()
        {
            if (Frontend.Version.UseOldVersion)
            {
                return DisableUpscalePre35();
            }

            if (m_HDDevices.Contains(SyraLin.Config.SystemConfiguration.Devicename))
                return true;

            // Without a device, only the device name list can qualify.
            if (m_Device == null)
                return false;

            var deviceInfo = m_Device.DeviceInfo;             // OpenGL info

            if (m_HDGpus.Contains(deviceInfo))
                return true;

            // Adreno
            if (deviceInfo.StartsWith("Adreno (TM) "))
            {
                if (GetNumber(deviceInfo, 12) >= 320)   // e.g.   430, 420, 405, 400, 330, 320, 307, 306
                    return true;
            }
            // Mali
            else if (deviceInfo.StartsWith("Mali-T"))     // e.g.   604, 760, 764, 765, 775, 860, 864, 880
            {
                if (GetNumber(deviceInfo, 6) >= 760)
                    return true;
            }

            return false;
        }

        private bool DisableUpscalePre35()
        {
            if (m_Device == null)
                return false;

            var deviceInfo = m_Device.DeviceInfo;

            if (deviceInfo.StartsWith("Adreno (TM) "))
            {
                if (GetNumber(deviceInfo, 12) >= 330)
                    return true;
            }
            else if (deviceInfo.StartsWith("Mali-T"))
            {
                if (GetNumber(deviceInfo, 6) >= 760)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Parses the run of digits starting at pos: 'Mali-T760' at 6 gives 760, and 'Adreno (TM)
        /// 430' at 12 gives 430. No digit at pos, a pos past the end, or digits that TryParse
        /// rejects, such as a run too long for int, give 0, which fails every threshold.
        /// </summary>
        private int GetNumber(string info, int pos)
        {
            int posStart = pos;
            while (pos < info.Length && char.IsNumber(info[pos]))
                ++pos;

            if (posStart == pos)
                return 0;

            string sPart = info.Substring(posStart, pos - posStart);

            int nResult;
            if (int.TryParse(sPart, out nResult))
                return nResult;

            return 0;
        }

        /// <summary>
        /// Returns true when the surface should be halved. Eco mode halves screens of at least
        /// 1600x960 above 350 dpi even when ForceHD is set. Otherwise ForceHD prevents halving, and
        /// without it screens of at least 1600x960 are halved until SwapChainOnReady clears
        /// m_CheckUpscale. For example, 1920x1080 at 400 dpi with eco mode off returns true before
        /// HD is allowed.
        /// </summary>
        private bool CheckUpscale(int width, int height, int dpi)
        {
            var oldMode = SyraLin.Config.ConfigManager.GetValue<string>("System", "Ecomode", "off");
            bool ecoMode = oldMode == "on";
            if (ecoMode == true)
            {
                // For UI scaling
                if (width >= 1600 && height >= 960 && dpi > 350)
                    return true;
            }

            // Do not check/forbid HD as HD could be forced by config
            if (SyraLin.Config.ConfigManager.GetValue<bool>("System", "ForceHD", false))
                return false;

            if (m_CheckUpscale && width >= 1600 && height >= 960)
                return true;

            return false;
        }

        /// <summary>
        /// Reports the exception with crash details. A second crash with the same stack trace, even
        /// after a restart, is rethrown wrapped. Otherwise it is recorded, frames stop because the
        /// update handler is removed, and the host is asked to restart on the current build.
        /// </summary>
        protected void TrapCrash(Exception e)
        {
            var custom = Frontend.Application.CollectCrashDetails();
            Console.ReportWarning(e, custom);

            if (m_LastException != null && m_LastException.StackTrace == e.StackTrace)
            {
                throw new Exception("Crash trap full - same crash again", e);
            }
            m_LastException = e;

            if (m_SwapChain != null)
                m_SwapChain.SetUpdateHandler(null);

            m_Host.Restart(Frontend.Version.Build);
        }

        [SyraLin.Base.MergerCustomReset]
        internal static void Reset()
        {
        }
    }
}
