/*
 * GL vertex or index buffer object that stays registered with its Device for its whole life. Reset
 * maps the description's bind flags and usage onto a GL target and usage hint, then creates and
 * fills the object inside a resource creation context. With the AutoReset flag it also registers
 * the buffer and its description, so the device can recreate it after a reset and fire the handler
 * given to SetAutoResetHandler to refill it. m_Id is -1 while no GL object exists.
 */
using System;
using OpenTK.Graphics.ES20;

namespace SyraLin.Display.OpenGLES2
{
    internal class Buffer : Resource, IBuffer
    {
        protected int       m_Id                = -1;
        protected int       m_Size;
        protected All       m_Type;
        protected All       m_Usage;
        protected DataSignature
                            m_Signature;

        protected Device    m_Device;
        protected AfterReset
                            m_ResetHandler;

        #region IBuffer Members

        /// <summary>
        /// Registers with the device at once. No GL object exists until Reset.
        /// </summary>
        public Buffer(Device device)
        {
            m_Device    = device;
            m_Device.AddBuffer(this);
        }

        /// <summary>
        /// Wraps an object that already exists under id, with its type, usage and size supplied by
        /// the caller.
        /// </summary>
        public Buffer(Device device, int id, All type, All usage, int size)
        {
            m_Device    = device;
            m_Id        = id;
            m_Type      = type;
            m_Usage     = usage;
            m_Size      = size;
            m_Device.AddBuffer(this);
        }

        /// <summary>
        /// Removes the device registration, deletes the GL object if there is one, and drops the
        /// auto-reset registration and its handler. Since m_Id is set back to -1, a second call
        /// issues no second delete.
        /// </summary>
        public void Dispose()
        {
            m_Device.RemoveBuffer(this);

            if (m_Id != -1)
            {
                m_Device.DeleteBuffer(m_Id);
                m_Id    = -1;
            }

            m_Device.RemoveAutoResetBuffer(this);
            m_ResetHandler = null;
        }

        /// <summary>
        /// Unlike Purge, issues no delete call. The buffer stays registered with the device.
        /// </summary>
        internal void Invalidate()
        {
            m_Id        = -1;
        }

        public void Purge()
        {
            if (m_Id != -1)
            {
                m_Device.DeleteBuffer(m_Id);
                m_Id = -1;
            }
        }

        public void SetDataSiganture(IDataSignature signature)
        {
            m_Signature = (DataSignature)signature;   
        }

        public void Reset(BufferDescription description)
        {
            Reset(description, IntPtr.Zero);
        }

        public void Reset(BufferDescription description, IntPtr data)
        {
            All type    = 0;
            All usage   = 0;

            // Only exactly VertexBuffer or IndexBuffer is handled. Any other flag value returns
            // and leaves the buffer as it was.
            switch (description.BindFlags)
            {
            case Bind.VertexBuffer:
                type    = All.ArrayBuffer;
                break;
            case Bind.IndexBuffer:
                type    = All.ElementArrayBuffer;
                break;
            default:
                return;
            }

            switch (description.Usage)
            {
            // Staging buffers get no GL object, and Reset returns without changes.
            case Usage.Default:
                usage   = All.StreamDraw;
                break;
            case Usage.Dynamic:
                usage   = All.DynamicDraw;
                break;
            case Usage.Immutable:
                usage   = All.StaticDraw;
                break;
            case Usage.Staging:
                return;
            }

            int id;
            // On a thread without a current context this makes a shared context current, and
            // disposal finishes the GL work before the id is stored.
            using(m_Device.GetResourceCreationContext())
            {
                // Create VBO
                GL.GenBuffers(1, out id);

                m_Device.BindBuffer(type, id);
                // A zero data pointer allocates ByteWidth bytes without filling them.
                GL.BufferData(type, (IntPtr)description.ByteWidth, data, usage);
            }

            m_Id        = id;
            m_Type      = type;
            m_Usage     = usage;
            m_Size      = description.ByteWidth;

            // AutoReset buffers hand their description to the device for later recreation.
            if ((description.MiscFlags & ResourceMisc.AutoReset) != 0)
                m_Device.AddAutoResetBuffer(this, description);
        }

        /// <summary>
        /// Binds this buffer and replaces its whole store with size bytes from data, keeping the
        /// usage hint from Reset; subResource plays no part.
        /// </summary>
        public override void UpdateResource(Device device, int subResource, int size, IntPtr data)
        {
            device.BindBuffer(m_Type, m_Id);
            GL.BufferData(m_Type, (IntPtr)size, data, m_Usage);
        }

        public void SetAutoResetHandler(AfterReset handler)
        {
            m_ResetHandler = handler;
        }

        /// <summary>
        /// Called with a device context after recreation, so the owner can upload its contents
        /// again. Does nothing without a handler.
        /// </summary>
        public void FireReset(IDeviceContext context)
        {
            if (m_ResetHandler != null)
                m_ResetHandler(context);
        }
        #endregion

        public int Id
        {
            get { return m_Id; }
        }

        public DataSignature Signature
        {
            get { return m_Signature; }
        }

        public override Resource.ResourceType Type
        {
            get { return ResourceType.Buffer; }
        }

        public All BufferType
        {
            get { return m_Type; }
        }

        public int Size
        {
            get { return m_Size; }
        }
    }
}
