/*
 * Android swap chain built on a GLView: it owns the view, works out the DPI of the render buffer
 * from the display metrics, and runs the per-frame logic that GLView calls on its render thread.
 * The first drawn frame initialises the device and raises OnReady. After a context recreation or a
 * Reset, the chain only clears the screen for several frames and then rebuilds device resources.
 * Otherwise it advances the device frame, calls the update handler and, for intervals above 1,
 * sleeps to hold a reduced frame rate. SetUpdateInterval may be called from another thread, and it
 * signals an event that cuts a pending sleep short.
 */
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using SyraLin.Application;
using OpenTK.Graphics.ES20;
using System;
using System.Threading;

namespace SyraLin.Display.OpenGLES2.Android
{
    public class SwapChain : ISwapChain
    {
        private SwapChainDescription m_Description;
        /// <summary>
        /// Backing delegate for OnReady, updated with compare-exchange loops rather than a lock.
        /// </summary>
        private SwapChainEvent OnReadyEvent;
        private Device m_Device;
        private GLView m_View;
        private float m_HDPI;
        private float m_VDPI;
        private UpdateSwapChain m_Handler;

        /// <summary>
        /// m_First marks that the first frame has not run yet. m_HasReseted asks OnDraw to run the
        /// delayed reset path.
        /// </summary>
        private bool m_First;
        private bool m_HasReseted;

        /// <summary>
        /// Tick at which the next throttled frame is due, or 0 while throttling is not running.
        /// </summary>
        private int m_TargetTick;

        private int m_UpdateInterval = 1;
        /// <summary>
        /// The frame throttle waits on this with a timeout. SetUpdateInterval sets it, so a new
        /// interval takes effect without waiting out the old delay.
        /// </summary>
        private AutoResetEvent m_IntervalChangeEvent;

        /// <summary>
        /// Size 0 until SurfaceChanged reports the real surface size.
        /// </summary>
        private DefaultRenderBufferResource     m_BackBuffer        = new DefaultRenderBufferResource(0, 0);
        private DefaultRenderBufferResource     m_DepthStencilBuffer= new DefaultRenderBufferResource(0, 0);

        /// <summary>
        /// Number of cleared frames still to show before a reset is carried out. It is restored to
        /// 5 after each reset.
        /// </summary>
        private int m_ResetFrameCount = 5;

        internal SwapChain(Device device, SwapChainDescription description)
        {
            m_IntervalChangeEvent = new AutoResetEvent(false);

            m_Device        = device;
            m_Description   = description;
            m_First         = true;

            // Init builds the GLView at once, so description.Parent must be an Android Context.
            Init();
        }

        public void Dispose()
        {
            if (m_View != null)
            {
                m_View.Dispose();
                m_View = null;
            }
        }

        /// <summary>
        /// Builds a new view and flags a reset. The device work happens later, on the render
        /// thread, in OnDraw.
        /// </summary>
        public void Reset()
        {
            m_HasReseted = true;
            Init();
        }

        /// <summary>
        /// Changes the buffer size at runtime. A positive width and height fix the surface to that
        /// size and rescale the DPI. Anything else returns the surface to its layout size and the
        /// physical DPI.
        /// </summary>
        public void SetNewSize(int width, int height)
        {
            m_Description.Width = width;
            m_Description.Height= height;

            var context         = (Context)m_Description.Parent;
            var windowManager   = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            var display         = windowManager.DefaultDisplay;
            var metrics         = new global::Android.Util.DisplayMetrics();            

            // From API level 19 the real metrics are read, which cover the whole display; below
            // that, GetMetrics is used.
            if((int)Build.VERSION.SdkInt >= 19)
                display.GetRealMetrics(metrics);
            else
                display.GetMetrics(metrics);

            if (m_Description.Width > 0 && m_Description.Height > 0)
            {
                // m_Description.Width and m_Description.Height are already following screen orientation
                // Adjust metrics accordingly.                
                int longSide    = metrics.WidthPixels;
                int shortSide   = metrics.HeightPixels;

                // The pixel counts are swapped when needed so that longSide is the larger one,
                // whatever the current rotation.
                if(shortSide > longSide)
                {
                    var temp    = shortSide;
                    shortSide   = longSide;
                    longSide    = temp;
                }

                // The DPI for given graphics buffer is scaled if buffer size is not the same as screen physical pixels size.
                // We therefore need to take it into account.
                m_HDPI          = metrics.Xdpi * m_Description.Width / (float)longSide;
                // Both DPI values scale the physical DPI by buffer size over screen size. For
                // example, at 400 dpi with 1920 long-side pixels and a 960 pixel wide buffer, 400
                // * 960 / 1920 gives 200 dpi.
                m_VDPI          = metrics.Ydpi * m_Description.Height / (float)shortSide;
            }
            else
            {
                m_HDPI          = metrics.Xdpi;
                m_VDPI          = metrics.Ydpi;
            }

            var sizeChangedEvent = new AutoResetEvent(false);
            // The surface holder is changed on the UI thread. The caller blocks on
            // sizeChangedEvent until that has happened, so on return the new size has been
            // requested and m_View reports it.
            Application.Application.s_MainActivity.RunOnUiThread(() =>
                {
                    if (m_Description.Width > 0 && m_Description.Height > 0)
                    {
                        m_View.Holder.SetFixedSize(m_Description.Width, m_Description.Height);
                        m_View.SetSize(m_Description.Width, m_Description.Height);
                    }
                    else
                        m_View.Holder.SetSizeFromLayout();
                    sizeChangedEvent.Set();
                });
            sizeChangedEvent.WaitOne();
            sizeChangedEvent.Dispose();
        }

        /// <summary>
        /// Creates the view and computes the DPI the same way SetNewSize does. It runs again on
        /// every Reset, which replaces m_View.
        /// </summary>
        protected void Init()
        {
            var context         = (Context)m_Description.Parent;

            m_View              = new GLView(context, this);

            var windowManager   = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            var display         = windowManager.DefaultDisplay;
            var metrics         = new global::Android.Util.DisplayMetrics();
            if((int) Build.VERSION.SdkInt >= 19)
                display.GetRealMetrics(metrics);
            else
                display.GetMetrics(metrics);

            if (m_Description.Width > 0 && m_Description.Height > 0)
            {
                // m_Description.Width and m_Description.Height are already following screen orientation
                // Adjust metrics accordingly.                
                int longSide    = metrics.WidthPixels;
                int shortSide   = metrics.HeightPixels;

                if(shortSide > longSide)
                {
                    var temp    = shortSide;
                    shortSide   = longSide;
                    longSide    = temp;
                }

                // The DPI for given graphics buffer is scaled if buffer size is not the same as screen physical pixels size.
                // We therefore need to take it into account.
                m_HDPI          = metrics.Xdpi * m_Description.Width / (float)longSide;
                // Same buffer-to-screen DPI scaling as in SetNewSize.
                m_VDPI          = metrics.Ydpi * m_Description.Height / (float)shortSide;
            }
            else
            {
                m_HDPI          = metrics.Xdpi;
                m_VDPI          = metrics.Ydpi;
            }
        }
        #region ISwapChain Members

        public IDevice Device
        {
            get { return m_Device; }
        }

        public object DisplayControl
        {
            get { return m_View; }
        }

        public void SetUpdateInterval(int interval)
        {
            // An unchanged interval sends no signal, so a waiting frame is not woken for nothing.
            if (m_UpdateInterval == interval)
                return;
            m_UpdateInterval            = interval;

            m_IntervalChangeEvent.Set();
        }

        public void SetBrightness(float factor)
        {
            Application.Application.Current.MainActivity.RunOnUiThread(() => 
            {
                // -1 hands the brightness back to the system setting. It stays -1 in automatic
                // mode.
                var value           = -1.0f;
                var scheduleMode    = (ScreenBrightness)Settings.System.GetInt(Application.Application.Current.MainActivity.ContentResolver,
                                                                        Settings.System.ScreenBrightnessMode);
                // In manual mode, scale the current system brightness level.
                if (scheduleMode == ScreenBrightness.ModeManual)
                {
                    var physical    = Settings.System.GetInt(Application.Application.Current.MainActivity.ContentResolver,
                                                            Settings.System.ScreenBrightness);

                    // The system setting is read on a 0 to 255 scale and turned into a fraction.
                    // For example, 128 at factor 0.5 gives about 0.25.
                    var floatValue  = physical / (float)255; 
                    value           = factor * floatValue;
                }

                var window          = Application.Application.Current.MainActivity.Window;
                var attributes      = window.Attributes;
                attributes.ScreenBrightness
                                    = value;
                window.Attributes   = attributes;
            });
        }

        public void SetKeepLightOn(bool value)
        {
            m_View.SetKeepLightOn(value);
        }

        public void SetUpdateHandler(UpdateSwapChain handler)
        {
            m_Handler = handler;
        }

        public int Width
        {
            // Reads the size the view last recorded, which stays 0 until the surface has been
            // sized.
            get { return m_View.FrameWidth; }
        }

        public int Height
        {
            get { return m_View.FrameHeight; }
        }

        public float HorizontalDPI
        {
            get { return m_HDPI; }
        }

        public float VerticalDPI
        {
            get { return m_VDPI; }
        }

        public event SwapChainEvent OnReady
        {
            add
            {
                // Retries when another thread changed the delegate between the read and the
                // exchange, so no subscription is lost.
                for (;;)
                {
                    var prev = OnReadyEvent;
                    var next = (SwapChainEvent) Delegate.Combine(prev, value);
                    if (Interlocked.CompareExchange(ref OnReadyEvent, next, prev) == prev)
                        return;
                }
            }
            remove
            {
                for (;;)
                {
                    var prev = OnReadyEvent;
                    var next = (SwapChainEvent) Delegate.Remove(prev, value);
                    if (Interlocked.CompareExchange(ref OnReadyEvent, next, prev) == prev)
                        return;
                }
            }
        }

        public ITexture BackBufferTexture
        {
            get { return m_BackBuffer; }
        }

        public ITexture DepthStencilTexture
        {
            get { return m_DepthStencilBuffer; }
        }

        internal SwapChainDescription Description
        {
            get { return m_Description; }
        }

        #endregion

        internal void OnDraw()
        {
            // SurfaceCreated has already set m_HasReseted before this first frame. It is cleared
            // here, so the first Init does not fall into the reset path on the next frame.
            if (m_First)
            {
                m_First = false;
                m_HasReseted = false;

                m_Device.Init();

                // OnReady is raised on the render thread, after the device has been initialised.
                if (OnReadyEvent != null)
                    OnReadyEvent(this);
            }
            else if (m_HasReseted)
            {
                // While a reset is pending, each frame only clears to black and returns without
                // calling the handler.
                GL.ClearColor(0, 0, 0, 0);
                GL.Clear(ClearBufferMask.ColorBufferBit);

                --m_ResetFrameCount;

                // The counter starts at 5, so frames take it to 4, 3, 2, 1 and 0, and the sixth
                // frame reaches -1 and triggers the rebuild.
                if (m_ResetFrameCount < 0)
                {
                    // Runs BeforeReset, device Init, recreation of auto-reset resources and then
                    // the after-reset event, so handlers fired last see resources that exist
                    // again.
                    m_Device.BeforeReset();
                    m_Device.Init();
                    m_Device.RecreateAutoResources();
                    m_Device.FireAfterReset();

                    m_ResetFrameCount = 5;
                    m_HasReseted = false;
                }
                return;
            }

            // Normal frame: the device advances and its current state is reset before the handler
            // draws.
            m_Device.NextFrame();
            m_Device.ResetCurrentState();

            if (m_Handler != null)
                m_Handler(this, m_Device.Context);
            else
            {                
                // Without a handler, the frame is just cleared.
                GL.ClearColor(0, 0, 0, 0);
                GL.Clear(ClearBufferMask.ColorBufferBit);
            }            

            // Intervals of 1 or less run at the display's own rate and zero the target, so
            // throttling starts fresh the next time it is enabled.
            if (m_UpdateInterval > 1)
            {
                int currentTick = System.Environment.TickCount;

                // Target 60hz, divide it by whatever interval it is wanted
                int targetInterval = 1000 / (60 / m_UpdateInterval);

                // The first throttled frame only starts the schedule.
                if (m_TargetTick == 0)
                {
                    m_TargetTick = currentTick;
                }
                else
                {
                    int tickDiff = currentTick - m_TargetTick;

                    // A frame more than four intervals late restarts the schedule at the current
                    // tick instead of catching up.
                    if (tickDiff > targetInterval * 4)
                    {
                        // too much delay
                        m_TargetTick = currentTick;
                    }
                    else if (tickDiff < targetInterval)
                    {
                        // Wait for next frame
                        int diff = targetInterval - tickDiff;
                        // An early frame waits out the rest of its interval. A frame late by up to
                        // four intervals skips the wait, so the schedule catches up.
                        if (diff > 0)
                            m_IntervalChangeEvent.WaitOne(diff);
                    }
                }

                // The due time advances by a fixed step instead of being set to now, so the waits
                // even out across frames.
                m_TargetTick += targetInterval;
            }
            else
                m_TargetTick = 0;
        }

        internal void SurfaceCreated(Javax.Microedition.Khronos.Egl.EGLConfig config)
        {
            // OpenGL context is recreated: We need to re-initialize OpenGL stuffs (shaders, vbo, ...)
            m_Device.InitEGL();

            // Will be reset OnDraw()
            m_HasReseted    = true;
        }

        internal void SurfaceChanged(int width, int height)
        {
            // Only the wrappers' sizes change here.
            m_BackBuffer.SetSize(width, height);
            m_DepthStencilBuffer.SetSize(width, height);
        }
    }

}
