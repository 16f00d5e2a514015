/*
 * Loads camera data as a raw byte array and hands it to registered callbacks. The constructor
 * starts the load, and DataLoaded queues a CameraJob with the manager. The job copies the memory
 * block's bytes when it is created, then publishes them in Execute, notifies users and finishes.
 * AddUser and the user list follow the same rules as BufferResource: callbacks are kept until
 * loading ends, or always in develop mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SyraLin.Display;
using SyraLin.Storage;

namespace SyraLin.Draw
{
    internal class CameraResource
    {
        protected class CameraJob : ResourceManager.IResourceUpdateJob
        {
            private CameraResource m_Resource;
            private byte[] m_Data;

            /// <summary>
            /// The bytes are copied when the job is queued, so the job holds an array of the
            /// stream's length rather than the memory block.
            /// </summary>
            public CameraJob(CameraResource resource, IMemoryBlock _data)
            {
                m_Resource = resource;
                using (Stream s = _data.GetStream())
                {
                    m_Data = new byte[s.Length];
                    s.Read(m_Data, 0, m_Data.Length);
                }
            }
            //-----------------------
            public void Execute(IDevice device)
            {
                // The data is published before users are notified, and FinishLoading comes last
                // because it may clear the user list.
                m_Resource.m_Data = m_Data;
                m_Resource.UpdateAllUsers();
                m_Resource.FinishLoading();
            }
        }

        protected struct ResourceUser
        {
            private ResourceManager.CameraLoaded m_Loaded;
            private object m_Context;

            public ResourceUser(ResourceManager.CameraLoaded loaded, object context)
            {
                m_Loaded = loaded;
                m_Context = context;
            }
            //-------------
            public void Update(byte[] data)
            {
                m_Loaded(data, m_Context);
            }
        }
        //--------------------------------------------

        private ResourceManager m_Manager;
        private string m_Path;

        protected byte[] m_Data;
        protected List<ResourceUser> m_User;

        public CameraResource(string path, ResourceManager manager)
        {
            m_Manager = manager;
            m_Path = path;
            Manager.Load(m_Path, DataLoaded);
        }
        //-------
        private void DataLoaded(string _sourcePath, IMemoryBlock _data)
        {
            // Missing data still reaches FinishLoading before the exception, so the manager's
            // completion count is kept.
            if (_data != null)
                m_Manager.AddResourceUpdateJob(new CameraJob(this, _data));
            else
            {
                FinishLoading();
                throw new NullReferenceException("No Camera Data: " + (_sourcePath != null ? _sourcePath : "(null)"));
            }
        }
        //-------
        public void AddUser(ResourceManager.CameraLoaded loaded, object context)
        {
            if (loaded == null)
                return;

            // Outside develop mode, a callback added after loading is only invoked immediately and
            // never stored.
            if (m_Data == null || m_Manager.DevelopMode)
            {
                if (m_User == null)
                    m_User = new List<ResourceUser>();
                
                m_User.Add(new ResourceUser(loaded, context));
            }
            if (m_Data != null)
                loaded.Invoke(m_Data, context);
        }
        protected void UpdateAllUsers()
        {
            if (m_User != null)
                for (int i = 0; i < m_User.Count; i++)
                    m_User[i].Update(m_Data);
        }
        //-------
        private void FinishLoading()
        {
            m_Manager.CameraResourceDone();
            // In develop mode the list survives, so every later delivery reaches all users again.
            if (!m_Manager.DevelopMode)
                m_User = null;
        }
    }
}
