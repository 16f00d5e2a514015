/*
 * Android surface view that renders with OpenGL ES and acts as its own renderer and EGL config
 * chooser. GLSurfaceView calls the renderer methods on its render thread, and each one is
 * forwarded to the owning SwapChain. Surface creation reinitialises EGL, a size change resizes the
 * back buffers, and every frame runs the swap chain's draw. Touch and key events go to the public
 * handlers when one is set and are then treated as consumed. The view keeps the last frame size,
 * set either by a surface change or by SetSize.
 */
using OpenTK.Graphics.ES20;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Opengl;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;
using SyraLin.Application;

namespace SyraLin.Display.OpenGLES2.Android
{
    internal class GLView : GLSurfaceView, GLSurfaceView.IRenderer, GLSurfaceView.IEGLConfigChooser
    {
        /// <summary>
        /// Optional input callbacks. When one is null, its events fall through to the base view.
        /// </summary>
        public MotionEventHandler OnTouch;
        public KeyEventHandler OnKeyDownEvent;
        public KeyEventHandler OnKeyUpEvent;

        protected int       m_Width;
        protected int       m_Height;
        protected SwapChain m_SwapChain;
        /// <summary>
        /// Last value sent to KeepScreenOn, so repeated calls with the same value post nothing to
        /// the UI thread.
        /// </summary>
        protected bool      m_LightOn;

        public GLView(Context context, SwapChain swapChain) : base(context)
        {
            // Asks the platform to keep the EGL context across pause and resume, so GL objects
            // need not be rebuilt after OnResume where the context survives.
            PreserveEGLContextOnPause = true;

            // We set explicit viewport size only for test rendering jobs (which ised fixed size).
            if(swapChain.Description.Width > 0 && swapChain.Description.Height > 0)
                Holder.SetFixedSize(swapChain.Description.Width, swapChain.Description.Height);

            m_SwapChain = swapChain;

            var    activityManager   = (ActivityManager)context.GetSystemService(Context.ActivityService);
            var    configInfos       = activityManager.DeviceConfigurationInfo;
            // ReqGlEsVersion holds the major version in its upper 16 bits. The shift below
            // therefore yields 2 from 0x20000 and 3 from 0x30000.
            int    reqGlEsVersion    = configInfos.ReqGlEsVersion;

            // Client version and config chooser have to be set before SetRenderer, which starts
            // the render thread.
            SetEGLContextClientVersion(reqGlEsVersion >> 16);
            SetEGLConfigChooser(this);
            SetRenderer(this);

            // Continuous mode redraws without requests, so OnDrawFrame runs every frame and the
            // swap chain does its own pacing.
            RenderMode                          = Rendermode.Continuously;
            Application.Application.Current.m_SurfaceView = this;
        }

        public override void OnPause()
        {
            base.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Runs on the GL thread with this view's context current.
        /// </summary>
        public void OnDrawFrame(IGL10 gl)
        {
            m_SwapChain.OnDraw();
        }

        /// <summary>
        /// Stores the size the platform reports, then resizes the back buffer and depth-stencil
        /// wrappers to match.
        /// </summary>
        public void OnSurfaceChanged(IGL10 gl, int width, int height)
        {
            m_Width     = width;
            m_Height    = height;
            m_SwapChain.SurfaceChanged(m_Width, m_Height);
        }

        public void OnSurfaceCreated(IGL10 gl, Javax.Microedition.Khronos.Egl.EGLConfig config)
        {
            // Called again whenever the context is recreated, which makes the swap chain
            // reinitialise EGL and schedule a device reset.
            m_SwapChain.SurfaceCreated(config);
        }

        public int FrameWidth
        {
            get { return m_Width;  }
        }

        public int FrameHeight
        {
            get { return m_Height; }
        }

        /// <summary>
        /// Overwrites the stored size without waiting for OnSurfaceChanged. SwapChain.SetNewSize
        /// calls this after requesting a fixed buffer size.
        /// </summary>
        public void SetSize(int width, int height)
        {
            m_Width     = width;
            m_Height    = height;
        }

        public void SetKeepLightOn(bool value)
        {
            if (m_LightOn == value)
                return;
            m_LightOn = value;
            // The field changes at once, so another call with the same value returns early. The
            // view property itself is set on the UI thread.
            Application.Application.Current.MainActivity.RunOnUiThread(() => KeepScreenOn = value);
        }

        /// <summary>
        /// Returning true consumes the event, so the base view never sees it while a handler is
        /// set.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if(OnTouch != null)
            {
                OnTouch(e);
                return true;
            }
            return base.OnTouchEvent(e);
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if(OnKeyDownEvent != null)
            {
                OnKeyDownEvent(keyCode, e);
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if(OnKeyUpEvent != null)
            {
                OnKeyUpEvent(keyCode, e);
                return true;
            }
            return base.OnKeyUp(keyCode, e);
        }

        /// <summary>
        /// The first call only reads the number of configs. The second fills an array of that size.
        /// </summary>
        public Javax.Microedition.Khronos.Egl.EGLConfig ChooseConfig(IEGL10 egl, EGLDisplay display)
        {
            int[] numConfigs = new int[1];
            egl.EglGetConfigs(display, null, 0, numConfigs);

            Javax.Microedition.Khronos.Egl.EGLConfig[] configs = new Javax.Microedition.Khronos.Egl.EGLConfig[numConfigs[0]];
            egl.EglGetConfigs(display, configs, configs.Length, numConfigs);

            Javax.Microedition.Khronos.Egl.EGLConfig result = null;

            // Best score so far. A config must score strictly more to replace the current choice,
            // so among equal scores the earliest config wins, and null is returned when no config
            // qualifies.
            int weight = 0;

            int desireRedSize   = 8;
            int desiredGreenSize= 8;
            int desiredBlueSize = 8;
            int desiredAlphaSize= 8;
            int desiredDepth    = 24;
            int desiredStencil  = 0;

            // Red, green, blue, alpha and depth each score 10 for an exact match, 5 for more and 1
            // for less, and a size of zero drops the config. Depth above 16 adds 1, and stencil 0
            // adds 10 while any larger stencil adds 5. For example, R8 G8 B8 A8 with depth 24 and
            // stencil 0 scores 50 + 1 + 10 = 61, while the same colours with depth 16 and stencil
            // 8 score 40 + 1 + 5 = 46.
            for (int i = 0; i != configs.Length; i++)
            {
                int configWeight = 0;

                var config = configs[i];
                
                // One scratch array is reused for every attribute query, so each value is copied
                // out before the next query.
                var attr = new int[1];
                egl.EglGetConfigAttrib(display, config, EGL10.EglAlphaSize, attr);
                var alphaSize = attr[0];

                egl.EglGetConfigAttrib(display, config, EGL10.EglRedSize, attr);
                var redSize = attr[0];

                egl.EglGetConfigAttrib(display, config, EGL10.EglGreenSize, attr);
                var greenSize = attr[0];

                egl.EglGetConfigAttrib(display, config, EGL10.EglBlueSize, attr);
                var blueSize = attr[0];

                egl.EglGetConfigAttrib(display, config, EGL10.EglDepthSize, attr);
                var depthSize = attr[0];

                egl.EglGetConfigAttrib(display, config, EGL10.EglStencilSize, attr);
                var stencilSize = attr[0];

                egl.EglGetConfigAttrib(display, config, EGL10.EglSamples, attr);
                var samples = attr[0];
                                
                egl.EglGetConfigAttrib(display, config, EGL10.EglSampleBuffers, attr);
                var sampleBuffers = attr[0];

                egl.EglGetConfigAttrib(display, config, EGL10.EglRenderableType, attr);
                var renderTypes = attr[0];

                // Configs that cannot render ES 2 are never scored.
                if((renderTypes & 4) != 0) // EGL_OPENGL_ES2_BIT
                {
                    // A continue in these chains moves on to the next config and discards its
                    // partial score.
                    if(redSize == desireRedSize)
                        configWeight += 10;
                    else if(redSize > desireRedSize)
                        configWeight += 5;
                    else if(redSize <= 0)
                        continue;
                    else
                        configWeight += 1;

                    if(blueSize == desiredBlueSize)
                        configWeight += 10;
                    else if(blueSize > desiredBlueSize)
                        configWeight += 5;
                    else if(blueSize <= 0)
                        continue;
                    else
                        configWeight += 1;

                    if(greenSize == desiredGreenSize)
                        configWeight += 10;
                    else if(greenSize > desiredGreenSize)
                        configWeight += 5;
                    else if(greenSize <= 0)
                        continue;
                    else
                        configWeight += 1;

                    if(alphaSize == desiredAlphaSize)
                        configWeight += 10;
                    else if(alphaSize > desiredAlphaSize)
                        configWeight += 5;
                    else if(alphaSize <= 0)
                        continue;
                    else
                        configWeight += 1;

                    if(depthSize == desiredDepth)
                        configWeight += 10;
                    else if(depthSize > desiredDepth)
                        configWeight += 5;
                    else if(depthSize <= 0)
                        continue;
                    else
                        configWeight += 1;

                    // Small bonus that separates depths above 16 bits from lower ones. For
                    // example, 32 bits ends at 5 + 1 and 20 bits at 1 + 1.
                    if(depthSize > 16)
                        configWeight += 1;

                    // Unlike the colour and depth checks, no stencil size rejects a config.
                    if(stencilSize == desiredStencil)
                        configWeight += 10;
                    else if(stencilSize > desiredStencil)
                        configWeight += 5;

                    if(configWeight > weight)
                    {
                        weight  = configWeight;
                        result  = config;
                    }
                }
            }

            return result;
        }
    }
}
