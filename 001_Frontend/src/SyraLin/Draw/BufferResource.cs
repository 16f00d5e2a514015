/*
 * Loads GPU index or vertex buffers from binary files and hands the finished IBuffer to registered
 * callbacks. Loading starts in the constructor or Reload, and DataLoaded reads the header and
 * decides the buffer kind from its leading magic value. LoadIndexBuffer or LoadVertexBuffer then
 * queues a job with the manager, and Execute runs it against an IDevice. Execute creates the
 * buffer or refills the existing one, attaches its data signature and notifies users.
 * FinishLoading reports completion to the manager and, outside develop mode, drops the user list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SyraLin.Display;
using SyraLin.Storage;

namespace SyraLin.Draw
{
    internal class BufferResource
    {
        /// <summary>
        /// Pairs a caller's callback with the context object it passed to AddUser, so the context
        /// goes back unchanged each time the buffer is delivered.
        /// </summary>
        protected struct ResourceUser
        {
            private ResourceManager.BufferLoaded m_Loaded;
            private object m_Context;

            public ResourceUser(ResourceManager.BufferLoaded loaded, object context)
            {
                m_Loaded = loaded;
                m_Context = context;
            }
            public void Update(IBuffer buffer)
            {
                m_Loaded(buffer, m_Context);
            }
        }
        /// <summary>
        /// Holds everything read from an index-buffer header until the manager runs the job against
        /// the device.
        /// </summary>
        protected class IndexBufferJob : ResourceManager.IResourceUpdateJob
        {
            protected BufferResource m_Resource;
            protected int m_Type;
            protected int m_Count;
            protected int m_Offset;
            protected IMemoryBlock m_Data;

            public IndexBufferJob(BufferResource resource, int type, int count, int offset, IMemoryBlock data)
            {
                m_Resource = resource;
                m_Type = type;
                m_Count = count;
                m_Offset = offset;
                m_Data = data;
            }
            //-----------------------
            public void Execute(IDevice device)
            {
                BufferDescription descrition = new BufferDescription();
                // A type of 1 means 16-bit indices (2 bytes each); any other value means 4 bytes.
                // For example, 300 indices of type 1 need 600 bytes.
                int size = m_Count * (m_Type == 1 ? 2 : 4);
                descrition.ByteWidth = size;
                descrition.BindFlags = Bind.IndexBuffer;
                descrition.Usage = Usage.Immutable;

                DataSignatureElement[] element = new DataSignatureElement[1];
                element[0].Name = "Index";
                element[0].Offset = 0;
                element[0].Format = m_Type == 1 ? Format.R16_UInt : Format.R32_UInt;

                // The signature stride matches the index size used for ByteWidth, so the two must
                // stay in step.
                IDataSignature signature = device.CreateDataSignature(element, m_Type == 1 ? 2 : 4);

                // On the first load there is no buffer yet, so one is created. After a Reload, the
                // existing IBuffer is refilled instead, so callers keep a reference that stays
                // valid. The offset skips the header and points at the index data.
                if (m_Resource.m_Buffer == null)
                    m_Resource.m_Buffer = device.CreateBuffer(descrition, m_Data.Pointer + m_Offset);
                else
                    m_Resource.m_Buffer.Reset(descrition, m_Data.Pointer + m_Offset);
                
                // The signature is attached before users are notified, so every callback receives
                // a complete buffer.
                m_Resource.m_Buffer.SetDataSiganture(signature);
                m_Resource.UpdateAllUsers();
                // Runs after UpdateAllUsers because, outside develop mode, FinishLoading discards
                // the user list.
                m_Resource.FinishLoading();
                
                // The job owns the memory block, which is released only after the device has
                // copied its contents.
                m_Data.Dispose();
            }
        }
        protected class VertexBufferJob : ResourceManager.IResourceUpdateJob
        {
            protected BufferResource m_Resource;
            private DataSignatureElement[] m_SignatureElements;
            protected int m_Vertices;
            protected int m_Stride;
            protected int m_Offset;
            protected IMemoryBlock m_Data;

            public VertexBufferJob(BufferResource resource, DataSignatureElement[] signatureElements, int vertices, int stride, int offset, IMemoryBlock data)
            {
                m_Resource = resource;
                m_SignatureElements = signatureElements;
                m_Vertices = vertices;
                m_Stride = stride;
                m_Offset = offset;
                m_Data = data;
            }
            //----------------------
            public void Execute(IDevice device)
            {
                BufferDescription descrition = new BufferDescription();
                // For example, 100 vertices with a 32-byte stride give a 3200-byte buffer.
                descrition.ByteWidth = m_Vertices * m_Stride;
                descrition.BindFlags = Bind.VertexBuffer;
                descrition.Usage = Usage.Immutable;

                IDataSignature signature = device.CreateDataSignature(m_SignatureElements, m_Stride);

                if (m_Resource.m_Buffer == null)
                    m_Resource.m_Buffer = device.CreateBuffer(descrition, m_Data.Pointer + m_Offset);
                else
                    m_Resource.m_Buffer.Reset(descrition, m_Data.Pointer + m_Offset);
                
                m_Resource.m_Buffer.SetDataSiganture(signature);
                m_Resource.UpdateAllUsers();
                m_Resource.FinishLoading();
                
                m_Data.Dispose();
            }
        }

        protected ResourceManager m_Manager;
        protected IBuffer m_Buffer;
        protected List<ResourceUser> m_User;

        /// <summary>
        /// Loading starts immediately; users added before the job runs are queued in m_User.
        /// </summary>
        public BufferResource(string path, ResourceManager manager)
        {
            m_Manager = manager;
            Manager.Load(path, DataLoaded);
        }
        //------------------
        public void AddUser(ResourceManager.BufferLoaded loaded, object context)
        {
            if (loaded == null)
                return;

            // A callback is kept when the buffer isn't ready yet, or in develop mode so that later
            // reloads reach it again. Otherwise the callback is only invoked once, right here.
            if (m_Buffer == null || m_Manager.DevelopMode)
            {
                if (m_User == null)
                    m_User = new List<ResourceUser>();
                
                m_User.Add(new ResourceUser(loaded, context));
            }
            // With a buffer already present, the caller is served at once. In develop mode it is
            // also stored for future reloads.
            if (m_Buffer != null)
                loaded.Invoke(m_Buffer, context);
        }
        protected void UpdateAllUsers()
        {
            if (m_User != null)
                for (int i = 0; i < m_User.Count; i++)
                    m_User[i].Update(m_Buffer);
        }
        //----------------------
        protected void DataLoaded(string _sourcePath, IMemoryBlock _data)
        {
            // The reader is disposed at the end of the block, but the memory block itself passes
            // to the queued job, which disposes it later.
            if (_data != null)
            {
                using (BinaryReader reader = new BinaryReader(_data.GetStream()))
                {
                    int magic = reader.ReadInt32();
                    reader.ReadInt32(); //version
                    // For a magic value that matches neither case, no job is queued.
                    switch (magic)
                    {
                        case 0x46554249: /* IBUF */
                            LoadIndexBuffer(reader, _data);
                            break;
                        case 0x46554256: /* VBUF */
                            LoadVertexBuffer(reader, _data);
                            break;
                    }
                }
            }
            else
            {
                // Completion is still reported to the manager before throwing, so its pending
                // count stays consistent.
                FinishLoading();
                throw new NullReferenceException("No Buffer Data: " + (_sourcePath != null ? _sourcePath : "(null)"));
            }
        }
        //------------------
        protected void LoadIndexBuffer(BinaryReader reader, IMemoryBlock data)
        {
            reader.ReadInt32(); //Length
            int type = reader.ReadInt32();
            int count = reader.ReadInt32();
            // The stream position right after the header becomes the data offset. The length field
            // was read only to skip it.
            int offset = (int)reader.BaseStream.Position;
            m_Manager.AddResourceUpdateJob(new IndexBufferJob(this, type, count, offset, data));
        }
        protected void LoadVertexBuffer(BinaryReader reader, IMemoryBlock data)
        {
            //DataSignature
            int elements = reader.ReadInt32();
            // The vertex header has no length field: element count, stride and vertex count follow
            // the version directly.
            int stride = reader.ReadInt32();
            int vertices = reader.ReadInt32();
            DataSignatureElement[] signatureElements = new DataSignatureElement[elements];

            for (int e = 0; e < signatureElements.Length; e++)
            {
                signatureElements[e].Name = reader.ReadString();
                int format = reader.ReadInt32();
                // Format codes 1 to 12 map to device formats, and any other code falls back to
                // R32_Float.
                switch (format)
                {
                    case 1: signatureElements[e].Format = Format.R32_Float; break;
                    case 2: signatureElements[e].Format = Format.R32G32_Float; break;
                    case 3: signatureElements[e].Format = Format.R32G32B32_Float; break;
                    case 4: signatureElements[e].Format = Format.R32G32B32A32_Float; break;
                    case 5: signatureElements[e].Format = Format.R32_UInt; break;
                    case 6: signatureElements[e].Format = Format.R32G32_UInt; break;
                    case 7: signatureElements[e].Format = Format.R32G32B32_UInt; break;
                    case 8: signatureElements[e].Format = Format.R32G32B32A32_UInt; break;
                    case 9: signatureElements[e].Format = Format.R8_UInt; break;
                    case 10: signatureElements[e].Format = Format.R8G8_UInt; break;
                    case 11: signatureElements[e].Format = Format.R8G8B8_UNorm; break;
                    case 12: signatureElements[e].Format = Format.R8G8B8A8_UInt; break;
                    default: signatureElements[e].Format = Format.R32_Float; break;
                }
                signatureElements[e].Offset = reader.ReadInt32();
            }
            // The position after the last element entry marks where the vertex data starts.
            int offset = (int)reader.BaseStream.Position;
            m_Manager.AddResourceUpdateJob(new VertexBufferJob(this, signatureElements, vertices, stride, offset, data));
        }
        //-------------
        internal void Reset()
        {
            // Only calls Purge and keeps the IBuffer object, so the job of a later Reload takes
            // the Reset branch and refills it.
            if (m_Buffer != null)
                m_Buffer.Purge();
        }
        //-------------
        internal void Reload(string path)
        {
            // Runs the same DataLoaded path as the constructor. Users kept in develop mode are
            // notified again when the job runs.
            Manager.Load(path, DataLoaded);
        }
        //------------------
        private void FinishLoading()
        {
            // Tells the manager this buffer has finished, whether loading succeeded or the data
            // was missing.
            m_Manager.BufferResourceDone();
            if (!m_Manager.DevelopMode)
                m_User = null;
        }
    }
}
