/*
 * Reads a mesh file once and shares the result with every caller. The constructor starts the load,
 * MeshLoaded queues a MeshJob on the manager, and the job builds the LoadedMesh with the device.
 * FinishLoading then reports to the manager and answers the callbacks AddUser queued. Resource set
 * masks added before the mesh exists reach the LoadedMesh constructor; later ones go through
 * SetResourceSets.
 */
using System.Collections.Generic;
using System.IO;

using SyraLin.Display;
using SyraLin.Storage;

namespace SyraLin.Draw
{
    /// <summary>
    /// Mesh file shared by every mesh node that names it; the file is read into one LoadedMesh,
    /// whose buffers and materials then load on their own.
    /// </summary>
    internal class MeshResource
    {
        protected struct ResourceUser
        {
            private ResourceManager.MeshLoaded m_Loaded;
            private object m_Context;

            public ResourceUser(ResourceManager.MeshLoaded loaded, object context)
            {
                m_Loaded = loaded;
                m_Context = context;
            }

            public void Update(IMesh mesh)
            {
                m_Loaded(mesh, m_Context);
            }
        }

        protected class MeshJob : ResourceManager.IResourceUpdateJob
        {
            private MeshResource m_Resource;
            private IMemoryBlock m_Data;

            public MeshJob(MeshResource resource, IMemoryBlock data)
            {
                m_Resource = resource;
                m_Data = data;
            }

            public void Execute(IDevice device)
            {
                using (BinaryReader reader = new BinaryReader(m_Data.GetStream()))
                {
                    // m_ResourceSets here already holds every mask that AddResourceSet added
                    // before the job ran.
                    m_Resource.m_Mesh = new LoadedMesh(m_Resource.m_Manager, m_Resource.m_Path, reader, m_Resource.m_ResourceSets);
                }
                m_Data.Dispose();
                // Runs only after m_Mesh is set, so the queued users receive the finished mesh.
                m_Resource.FinishLoading();
            }
        }

        protected ResourceManager m_Manager;
        protected string m_Path;
        protected LoadedMesh m_Mesh;
        protected ulong m_ResourceSets;
        protected List<ResourceUser> m_User;

        public MeshResource(string path, ResourceManager manager)
        {
            m_Path = path;
            m_Manager = manager;

            Storage.Manager.Load(path, MeshLoaded);
        }

        /// <summary>
        /// Called at once when the mesh is already read, else when it is.
        /// </summary>
        public void AddUser(ResourceManager.MeshLoaded loaded, object context)
        {
            // While m_Mesh is null the callback waits in m_User until FinishLoading.
            if (m_Mesh == null)
            {
                if (m_User == null)
                {
                    m_User = new List<ResourceUser>();
                }
                m_User.Add(new ResourceUser(loaded, context));
                return;
            }
            loaded(m_Mesh, context);
        }

        public void AddResourceSet(ulong mask)
        {
            // Masks accumulate by OR: adding 0x1 and then 0x4 gives 0x5, and the whole union is
            // passed on, not only the new bits.
            m_ResourceSets |= mask;
            if (m_Mesh != null)
            {
                m_Mesh.SetResourceSets(m_ResourceSets);
            }
        }

        private void FinishLoading()
        {
            // The manager is told the load is done on success and on missing data alike.
            m_Manager.MeshResourceDone();

            if (m_User != null && m_Mesh != null)
            {
                foreach (ResourceUser user in m_User)
                {
                    user.Update(m_Mesh);
                }
            }
            // When m_Mesh is null the queued callbacks are dropped here without being called.
            m_User = null;
        }

        protected void MeshLoaded(string _sourcePath, IMemoryBlock _data)
        {
            if (_data != null)
            {
                m_Manager.AddResourceUpdateJob(new MeshJob(this, _data));
            }
            else
            {
                // Without data no job is queued, so the manager is notified here before the
                // exception.
                FinishLoading();
                throw new FileNotFoundException("No Mesh Data: " + (_sourcePath ?? "(null)"));
            }
        }
    }
}
