/*
 * Android EGL side of the OpenGL ES 2 device. It captures the master EGL display, context and
 * surfaces from whichever thread is current when InitEGL runs, and it hands out resource creation
 * contexts so GL objects can be built from any thread. A thread that already has a current context
 * gets a shared object whose disposal only calls GL.Finish. A thread without one gets a new 1x1
 * pbuffer context that shares objects with the master context and is made current before it is
 * returned. Swap chains created here are kept in a list so Reset reaches each of them. InitEGL
 * must have run before a context-less thread asks for a creation context, because the pbuffer
 * context is built from the master display and context.
 */
using Android.Content.PM;
using Android.Provider;
using SyraLin.Application;
using OpenTK.Graphics.ES20;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SyraLin.Display.OpenGLES2.Android
{
    internal partial class Device : OpenGLES2.Device
    {
        /// <summary>
        /// Returned when the calling thread already has a current context, so nothing has to be
        /// made current. Disposing it waits with GL.Finish until queued commands complete, so
        /// objects made inside the using block are complete before they are used elsewhere.
        /// </summary>
        private class DefaultResourceCreationContext : IDisposable
        {
            public void Dispose()
            {
                GL.Finish();
            }
        }

        protected partial class ResourceCreationContext : IDisposable
        {
            /// <summary>
            /// Owning device, the pbuffer surface and the shared context. Activate uses the surface
            /// as both the draw and the read surface.
            /// </summary>
            protected Device              m_Device;
            protected IntPtr              m_Surface;
            protected IntPtr              m_Context;

            /// <summary>
            /// A 1x1 pbuffer and an ES2 context sharing objects with the master context, so a
            /// thread without a current context can create GL resources.
            /// </summary>
            public ResourceCreationContext(Device device)
            {
                m_Device = device;
                int[] configAttributes = { 0x3033 /*SURFACE_TYPE*/, 0x0001 /*PBUFFER_BIT*/, 0x3040 /*RENDERABLE_TYPE*/, 0x0004 /*OPENGL_ES2_BIT*/, 0x3038 /*NONE*/ };
                IntPtr[] configs = new IntPtr[1];
                int count;
                // Asks for a single config that supports pbuffers and ES 2 rendering. The same
                // config is used for the surface and the context, so the two are compatible in
                // eglMakeCurrent.
                Device.eglChooseConfig(device.m_MasterDisplay, configAttributes, configs, 1, out count);
                m_Surface = Device.eglCreatePbufferSurface(device.m_MasterDisplay, configs[0], new int[] { 0x3057 /*WIDTH*/, 1, 0x3056 /*HEIGHT*/, 1, 0x3038 });
                // Passing the master context as share context makes buffers, textures and programs
                // created here visible to the rendering context. Client version 2 selects ES 2.
                m_Context = Device.eglCreateContext(device.m_MasterDisplay, configs[0], device.m_MasterContext, new int[] { 0x3098 /*CONTEXT_CLIENT_VERSION*/, 2, 0x3038 });
            }

            public void Activate()
            {
                // Binds the pbuffer and the context to the calling thread, so later GL calls on
                // that thread go to this context.
                Device.eglMakeCurrent(m_Device.m_MasterDisplay, m_Surface, m_Surface, m_Context);
            }

            public void Dispose()
            {
                // Waits for the GL commands issued while this context was current, so resources
                // are complete before another context uses them. Nothing here releases the
                // context, so it stays current on the thread.
                GL.Finish();
            }
        }
        
        /// <summary>
        /// Delegate shapes for extension entry points. InitEGL binds them at runtime through
        /// eglGetProcAddress rather than through DllImport.
        /// </summary>
        public delegate IntPtr EGLCreateImageKHR(IntPtr dpy, IntPtr ctx, int target, IntPtr buffer, [In]int[] attrib_list);
        public delegate bool EGLDestroyImageKHR(IntPtr dpy, IntPtr image);
        public delegate UInt64 GetSystemTimeFrequencyNV();
        public delegate UInt64 GetSystemTimeNV();

        /// <summary>
        /// Selectors passed to eglGetCurrentSurface to fetch the draw surface and the read surface
        /// separately.
        /// </summary>
        private const int EGL_DRAW = 0x3059;
        private const int EGL_READ = 0x305A;

        public EGLCreateImageKHR eglCreateImageKHR;
        public EGLDestroyImageKHR eglDestroyImageKHR;
        /// <summary>
        /// Captured from the current thread in InitEGL. Resource creation contexts are created on
        /// m_MasterDisplay and share objects with m_MasterContext.
        /// </summary>
        private IntPtr m_MasterContext;
        private IntPtr m_MasterDisplay;
        private IntPtr m_MasterReadSurface;
        private IntPtr m_MasterDrawSurface;

        /// <summary>
        /// Direct imports of the EGL functions that this class calls without a runtime lookup.
        /// </summary>
        [DllImport("EGL.so", EntryPoint = "eglGetProcAddress")]
        public static extern IntPtr eglGetProcAddress([In] string name);
        
        [DllImport("EGL.so", EntryPoint = "eglGetCurrentContext")]
        public static extern IntPtr eglGetCurrentContext();

        [DllImport("EGL.so", EntryPoint = "eglGetCurrentDisplay")]
        public static extern IntPtr eglGetCurrentDisplay();
        
        [DllImport("EGL.so", EntryPoint = "eglGetCurrentSurface")]
        public static extern IntPtr eglGetCurrentSurface(int readDraw);
        
        [DllImport("EGL.so", EntryPoint = "eglMakeCurrent")]
        public static extern bool eglMakeCurrent(IntPtr dpy, IntPtr draw, IntPtr read, IntPtr ctx);
        
        [DllImport("EGL.so", EntryPoint = "eglCreatePbufferSurface")]
        public static extern IntPtr eglCreatePbufferSurface(IntPtr dpy, IntPtr config, [In]int[] attrib_list);
        
        [DllImport("EGL.so", EntryPoint = "eglCreateContext")]
        public static extern IntPtr eglCreateContext(IntPtr dpy, IntPtr config, IntPtr share_context, [In]int[] attrib_list);
        
        [DllImport("EGL.so", EntryPoint = "eglBindAPI")]
        public static extern bool eglBindAPI(int api);
        
        [DllImport("EGL.so", EntryPoint = "eglChooseConfig")]
        public static extern bool eglChooseConfig(IntPtr dpy, [In]int[] attributeList, [In, Out]IntPtr[] configs, int config_size, out int num_config);
        
        [DllImport("EGL.so", EntryPoint = "eglGetError")]
        public static extern int eglGetError();
        
        /// <summary>
        /// m_SwapChains lets Reset reach every swap chain this device created. m_ResourceContext
        /// keeps each pbuffer context handed out and is guarded by a lock, because creation
        /// contexts are requested from threads that have no context of their own.
        /// </summary>
        private List<SwapChain>                     m_SwapChains = new List<SwapChain>();
        private DefaultResourceCreationContext      m_DefaultResourceCreationContext = new DefaultResourceCreationContext();
        private List<ResourceCreationContext>       m_ResourceContext = new List<ResourceCreationContext>();

        public Device() : base()
        {
        }

        public override ISwapChain CreateSwapChain(SwapChainDescription description)
        {
            var result = new SwapChain(this, description);
            m_SwapChains.Add(result);
            return result;
        }

        public override void Reset()
        {
            foreach(var swapChain in m_SwapChains)
            {
                swapChain.Reset();
            }
        }

        /// <summary>
        /// Callers wrap the returned object in a using block, as Buffer.Reset does, so it is
        /// disposed after their GL calls.
        /// </summary>
        internal override IDisposable GetResourceCreationContext()
        {
            // A non-zero current context means this thread can already issue GL calls, so the
            // shared default object is enough.
            IntPtr context = eglGetCurrentContext();
            if(context != IntPtr.Zero)
                return m_DefaultResourceCreationContext;
            
            // Otherwise a fresh context is built and made current on this thread before it is
            // returned.
            var resourceCreationContext = new ResourceCreationContext(this);
            resourceCreationContext.Activate();

            lock(m_ResourceContext)
            {
                m_ResourceContext.Add(resourceCreationContext);
            }

            return resourceCreationContext;
        }

        public void InitEGL()
        {
            // The image extension functions are resolved unconditionally. The NV timing pair is
            // resolved only for non-zero pointers and is invoked only when both delegates exist.
            eglCreateImageKHR  = (EGLCreateImageKHR)Marshal.GetDelegateForFunctionPointer(eglGetProcAddress("eglCreateImageKHR"), typeof(EGLCreateImageKHR));
            eglDestroyImageKHR = (EGLDestroyImageKHR)Marshal.GetDelegateForFunctionPointer(eglGetProcAddress("eglDestroyImageKHR"), typeof(EGLDestroyImageKHR));

            IntPtr sync64_1Ptr = eglGetProcAddress("eglGetSystemTimeFrequencyNV"), sync64_2Ptr = eglGetProcAddress("eglGetSystemTimeNV");
            var sync64_1       = sync64_1Ptr == IntPtr.Zero ? null : (GetSystemTimeFrequencyNV)Marshal.GetDelegateForFunctionPointer(sync64_1Ptr, typeof(GetSystemTimeFrequencyNV));
            var sync64_2       = sync64_2Ptr == IntPtr.Zero ? null : (GetSystemTimeNV)Marshal.GetDelegateForFunctionPointer(sync64_2Ptr, typeof(GetSystemTimeNV));

            if(sync64_1 != null && sync64_2 != null)
            {
                sync64_1();
                sync64_2();
            }

            // Must run on the thread whose EGL context is current, which is the GLView render
            // thread when SwapChain.SurfaceCreated calls it. A recreated context therefore
            // refreshes these handles.
            m_MasterContext     = eglGetCurrentContext();
            m_MasterDisplay     = eglGetCurrentDisplay();
            m_MasterReadSurface = eglGetCurrentSurface(EGL_READ);
            m_MasterDrawSurface = eglGetCurrentSurface(EGL_DRAW);
        }

        public override void NextFrame()
        {
            base.NextFrame();
        }
    }
}
