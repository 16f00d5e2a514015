using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using SyraLin.Storage;
using SyraLin.Display;

namespace SyraLin.Draw.FX
{
    /// <summary>
    /// Effect resource object used in the background loading process.
    /// </summary>
    internal class EffectResource
    {
        /// <summary>
        /// Effect resource user.
        /// </summary>
        protected struct EffectUser
        {
            /// <summary>
            /// Callback and context are stored together so the same user can be notified again with
            /// its own context on every reload.
            /// </summary>
            private ResourceManager.EffectLoaded m_Loaded;
            private object m_Context;

            /// <summary>
            /// Initializes a new instance of the <see cref="EffectUser"/> struct.
            /// </summary>
            /// <param name="loaded">Loaded is called when the effect is loaded.</param>
            /// <param name="context">Context is the object which is passed to the Loaded callback function.</param>
            public EffectUser(ResourceManager.EffectLoaded loaded, object context)
            {
                m_Loaded = loaded;
                m_Context = context;
            }

            /// <summary>
            /// Called when the effect is loaded.
            /// </summary>
            /// <param name="effect">Effect which is managed by this <see cref="EffectResource"/> object.</param>
            public void Update(Effect effect)
            {
                // Invoked from the update job after the effect is built, so callbacks run on
                // whatever thread executes update jobs.
                m_Loaded(effect, m_Context);
            }
        }

        /// <summary>
        /// Effect resource update job.
        /// </summary>
        protected class EffectJob : ResourceManager.IResourceUpdateJob
        {
            private EffectResource m_Resource;
            private IMemoryBlock m_Data;

            /// <summary>
            /// Initializes a new instance of the <see cref="EffectJob"/> class.
            /// </summary>
            /// <param name="resource">Resource is the instance of the <see cref="EffectResource"/> object to use.</param>
            /// <param name="_data">The loaded memory block containing the effect data.</param>
            public EffectJob(EffectResource resource, IMemoryBlock _data)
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
                    // The base path of the effect file is passed so that paths inside the effect
                    // resolve relative to it.
                    Effect effect = new Effect(reader, basePath);

                    // Stored before the reader is disposed and before users are updated; AddUser
                    // callers arriving after this point are served immediately.
                    m_Resource.m_Effect = effect;
                }

                // free data
                m_Data.Dispose();

                // preload assets
                m_Resource.m_Effect.PreloadAssets(m_Resource.m_Manager);

                // set effect for all users
                m_Resource.UpdateAllUsers();

                // Runs after all users were updated, so in non-develop mode the user list is only
                // dropped once every waiting callback has fired.
                m_Resource.FinishLoading();
            }
        }

        // the effect resource manager
        protected ResourceManager m_Manager;

        // the path to the effect resource
        protected string m_Path;

        // the effect which is managed by this object
        protected Effect m_Effect;

        // list of users
        protected List<EffectUser> m_User;

        /// <summary>
        /// Initializes a new instance of the <see cref="EffectResource"/> class.
        /// </summary>
        /// <param name="path">The path to the resource.</param>
        /// <param name="manager">The resource manager.</param>
        public EffectResource(string path, ResourceManager manager)
        {
            // Path and manager must be set before Load, because the load callback may reach them
            // through the scheduled job.
            m_Path = path;
            m_Manager = manager;

            // load effect data
            Storage.Manager.Load(path, EffectLoaded);
        }

        /// <summary>
        /// Adds a user which permantely receives an updated effect.
        /// The callback function <paramref name="loaded"/> is called after the effect is fully loaded if the effect is loaded after this method is called.
        /// If the effect is already loaded <paramref name="loaded"/> is called immediately.
        /// </summary>
        /// <param name="loaded">Loaded is called when the effect is loaded.</param>
        /// <param name="context">Context is the object which is passed to the Loaded callback function.</param>
        public void AddUser(ResourceManager.EffectLoaded loaded, object context)
        {
            // add user to update list
            if (m_Effect == null || m_Manager.DevelopMode)
            {
                // create user list if not created
                if (m_User == null)
                {
                    // Created lazily, so a resource nobody waits on keeps no list.
                    m_User = new List<EffectUser>();
                }

                // In develop mode users stay registered even after loading, so a reloaded effect
                // reaches them again; otherwise only users waiting on an unloaded effect are kept.
                m_User.Add(new EffectUser(loaded, context));
            }

            // if effect is not null, call loaded callback function immediately
            if (m_Effect != null)
            {
                // When the effect is already present the callback fires at once; in develop mode
                // the user is also kept for later reloads.
                loaded(m_Effect, context);
            }
        }

        /// <summary>
        /// Executes Update(Effect) on all users.
        /// </summary>
        protected void UpdateAllUsers()
        {
            // Null once loading finished outside develop mode, or when no user was ever added.
            if (m_User != null)
            {
                foreach (EffectUser user in m_User)
                {
                    // Each user receives the same effect instance.
                    user.Update(m_Effect);
                }
            }
        }

        /// <summary>
        /// Notify the resource manager this object that this object is done loading.
        /// </summary>
        private void FinishLoading()
        {
            // tell resource manager that this object is done loading
            m_Manager.EffectResourceDone();

            // clear user list to free references if we are not in developer mode
            if (!m_Manager.DevelopMode)
            {
                // Dropping the list releases the callbacks and their contexts; later AddUser calls
                // are answered directly from the stored effect.
                m_User = null;
            }
        }

        /// <summary>
        /// Called by the storage manager when the effect is loaded.
        /// </summary>
        /// <param name="_sourcePath">The path to the file which is loaded.</param>
        /// <param name="_data">The memory block which contains the data.</param>
        protected void EffectLoaded(string _sourcePath, IMemoryBlock _data)
        {
            // Null data means the storage manager could not provide the file.
            if (_data != null)
            {
                // schedule job for BG-thread
                m_Manager.AddResourceUpdateJob(new EffectJob(this, _data));
            }
            else
            {
                // The manager is told loading is done before throwing, so its count of pending
                // resources still goes down on failure.
                FinishLoading();
                // throw new exception as there is no effect data
                throw new NullReferenceException("No Effect Data: " + (_sourcePath ?? "(null)"));
            }
        }
    }
}
