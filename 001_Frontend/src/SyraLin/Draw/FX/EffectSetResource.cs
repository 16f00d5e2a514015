using System;
using System.Collections.Generic;
using System.IO;

using SyraLin.Storage;
using SyraLin.Display;

namespace SyraLin.Draw.FX
{
    /// <summary>
    /// EffectSet resource object used in the background loading process.
    /// </summary>
    internal class EffectSetResource
    {
        /// <summary>
        /// EffectSet resource user.
        /// </summary>
        protected struct EffectSetUser
        {
            /// <summary>
            /// Callback and context are stored together so the same user can be notified again with
            /// its own context on every reload.
            /// </summary>
            private ResourceManager.EffectSetLoaded m_Loaded;
            private object m_Context;

            /// <summary>
            /// Initializes a new instance of the <see cref="EffectSetUser"/> struct.
            /// </summary>
            /// <param name="loaded">Loaded is called when the effectset is loaded.</param>
            /// <param name="context">Context is the object which is passed to the Loaded callback function.</param>
            public EffectSetUser(ResourceManager.EffectSetLoaded loaded, object context)
            {
                m_Loaded = loaded;
                m_Context = context;
            }

            /// <summary>
            /// Called when the effectset is loaded.
            /// </summary>
            /// <param name="effect">EffectSet which is managed by this <see cref="EffectSetResource"/> object.</param>
            public void Update(EffectSetData effect)
            {
                // Invoked from the update job after the set is parsed, so callbacks run on
                // whatever thread executes update jobs.
                m_Loaded(effect, m_Context);
            }
        }

        /// <summary>
        /// EffectSet resource update job.
        /// </summary>
        protected class EffectSetJob : ResourceManager.IResourceUpdateJob
        {
            private EffectSetResource m_Resource;
            private IMemoryBlock m_Data;

            /// <summary>
            /// Initializes a new instance of the <see cref="EffectSetJob"/> class.
            /// </summary>
            /// <param name="resource">Resource is the instance of the <see cref="EffectSetResource"/> object to use.</param>
            /// <param name="_data">The loaded memory block containing the effectset data.</param>
            public EffectSetJob(EffectSetResource resource, IMemoryBlock _data)
            {
                m_Resource = resource;
                m_Data = _data;
            }

            /// <summary>
            /// Executes this update job.
            /// </summary>
            /// <param name="device">Device is used to create device-dependend resources and is ignored at the moment.</param>
            public void Execute(SyraLin.Display.IDevice device)
            {
                // create BinaryReader from data
                using (BinaryReader reader = new BinaryReader(m_Data.GetStream()))
                {
                    // create effect data
                    string basePath = Storage.Manager.GetBasePath(m_Resource.m_Path);
                    // The set's own base path is passed so effect paths inside it resolve relative
                    // to the set file.
                    EffectSetData effect = new EffectSetData(basePath, reader);

                    // Stored before users are updated; AddUser callers arriving after this point
                    // are served immediately.
                    m_Resource.m_EffectSet = effect;
                }

                // free data
                m_Data.Dispose();

                // set effectset for all users
                m_Resource.UpdateAllUsers();

                // Runs after all users were updated, so in non-develop mode the list is only
                // dropped once every waiting callback has fired.
                m_Resource.FinishLoading();
            }
        }

        // the effectset resource manager
        protected ResourceManager m_Manager;

        // the path to the effectset resource
        protected string m_Path;

        // the effectset which is managed by this object
        protected EffectSetData m_EffectSet;

        // list of users
        protected List<EffectSetUser> m_User;

        /// <summary>
        /// Initializes a new instance of the <see cref="EffectSetResource"/> class.
        /// </summary>
        /// <param name="path">The path to the resource.</param>
        /// <param name="manager">The resource manager.</param>
        public EffectSetResource(string path, ResourceManager manager)
        {
            // Path and manager must be set before Load, because the load callback may reach them
            // through the scheduled job.
            m_Path = path;
            m_Manager = manager;

            // load effectset data
            Storage.Manager.Load(path, EffectSetLoaded);
        }

        /// <summary>
        /// Adds a user which permantely receives an updated effectset.
        /// The callback function <paramref name="loaded"/> is called after the effectset is fully loaded if the effectset is loaded after this method is called.
        /// If the effectset is already loaded <paramref name="loaded"/> is called immediately.
        /// </summary>
        /// <param name="loaded">Loaded is called when the effectset is loaded.</param>
        /// <param name="context">Context is the object which is passed to the Loaded callback function.</param>
        public void AddUser(ResourceManager.EffectSetLoaded loaded, object context)
        {
            // add user to update list
            if (m_EffectSet == null || m_Manager.DevelopMode)
            {
                // create user list if not created
                if (m_User == null)
                {
                    // Created lazily, so a set nobody waits on keeps no list.
                    m_User = new List<EffectSetUser>();
                }

                // In develop mode users stay registered after loading so a reloaded set reaches
                // them again; otherwise only users waiting on an unloaded set are kept.
                m_User.Add(new EffectSetUser(loaded, context));
            }

            // if effectset is not null, call loaded callback function immediately
            if (m_EffectSet != null)
            {
                // When the set is already present the callback fires at once; in develop mode the
                // user is also kept for later reloads.
                loaded(m_EffectSet, context);
            }
        }

        /// <summary>
        /// Executes Update(EffectSet) on all users.
        /// </summary>
        protected void UpdateAllUsers()
        {
            // Null once loading finished outside develop mode, or when no user was ever added.
            if (m_User != null)
            {
                foreach (EffectSetUser user in m_User)
                {
                    // Every user receives the same EffectSetData instance.
                    user.Update(m_EffectSet);
                }
            }
        }

        /// <summary>
        /// Notify the resource manager this object that this object is done loading.
        /// </summary>
        private void FinishLoading()
        {
            // tell resource manager that this object is done loading
            m_Manager.EffectSetResourceDone();

            // clear user list to free references if we are not in developer mode
            if (!m_Manager.DevelopMode)
            {
                // Dropping the list releases callbacks and contexts; later AddUser calls are
                // answered directly from the stored set.
                m_User = null;
            }
        }

        /// <summary>
        /// Called by the storage manager when the effectset is loaded.
        /// </summary>
        /// <param name="_sourcePath">The path to the file which is loaded.</param>
        /// <param name="_data">The memory block which contains the data.</param>
        protected void EffectSetLoaded(string _sourcePath, IMemoryBlock _data)
        {
            // Null data means the storage manager could not provide the file.
            if (_data != null)
            {
                // schedule job for BG-thread
                m_Manager.AddResourceUpdateJob(new EffectSetJob(this, _data));
            }
            else
            {
                // The manager is told loading is done before throwing, so its count of pending
                // resources still goes down on failure.
                FinishLoading();
                // throw new exception as there is no effect data
                throw new NullReferenceException("No Effectset Data: " + (_sourcePath ?? "(null)"));
            }
        }
    }
}
