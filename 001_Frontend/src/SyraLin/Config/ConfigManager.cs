/*
 * Merges several named config storages into one lookup. Reads try each storage in the order it was
 * added and convert the first hit to the requested type. Writes go to one named storage, and
 * OnConfigChanged is raised when that storage reports a change; changes a storage raises itself
 * are forwarded through the same event. The version hooks pair Clear, which nulls both collections
 * and the event, with ResetContainer, which builds empty ones. Between those two calls, GetValue,
 * SetValue and AddContainer all hit the null collections and throw.
 */
using System;
using System.Collections.Generic;

namespace SyraLin.Config
{

    public static class ConfigManager
    {
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            Clear();
        }

        internal static void VersionChangeRestart()
        {
            ResetContainer();
        }

        /// <summary>
        /// The reset counter is bumped before the collections are rebuilt empty, so any storages
        /// added earlier must be added again.
        /// </summary>
        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
            ResetContainer();
        }

        private static Dictionary<string, IConfigStorage> m_Container = new Dictionary<string, IConfigStorage>();
        private static List<IConfigStorage> m_ContainerOrder = new List<IConfigStorage>();

        /// <summary>
        /// The first storage in add order that has the entry wins. Its value goes through
        /// Convert.ChangeType, so a stored long 5 read as int gives 5, while a value that cannot
        /// convert throws instead of falling back. The default is returned only when no storage
        /// holds the entry.
        /// </summary>
        public static T GetValue<T>(string group, string entry, T defaultValue)
        {
            foreach (IConfigStorage config in m_ContainerOrder)
            {
                object value;
                if (config.TryGetValue(group, entry, out value))
                {
                    return (T)Convert.ChangeType(value, typeof(T));
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// An unknown storage name returns false and changes nothing. The event fires only when the
        /// storage itself returns true.
        /// </summary>
        public static bool SetValue(string storage, string group, string entry, object value)
        {
            IConfigStorage config;
            if (!m_Container.TryGetValue(storage, out config))
            {
                return false;
            }
            bool ret = config.SetValue(group, entry, value);
            if(ret && OnConfigChanged != null)
            {
                OnConfigChanged(group, entry, value);
            }
            return ret;
        }

        public static void AddContainer(string name, IConfigStorage storage)
        {
            // Re-adding a name replaces the dictionary entry and puts the new storage in the
            // old storage's place in the lookup order; the old storage loses its event handler.
            IConfigStorage old;
            int index = -1;
            if (m_Container.TryGetValue(name, out old))
            {
                index = m_ContainerOrder.IndexOf(old);
                old.OnExternalChange -= OnExternalChange;
            }
            // The key is removed first so that Add does not throw when the name already exists.
            m_Container.Remove(name);
            m_Container.Add(name, storage);
            if (index >= 0)
            {
                m_ContainerOrder[index] = storage;
            }
            else
            {
                m_ContainerOrder.Add(storage);
            }
            // The handler is attached on every add, so a storage added under two names is
            // subscribed twice.
            storage.OnExternalChange += OnExternalChange;
        }

        private static void OnExternalChange(string group, string name, object value)
        {
            if(OnConfigChanged != null)
            {
                OnConfigChanged(group, name, value);
            }
        }

        public static event ConfigChanged OnConfigChanged;

        /// <summary>
        /// The collections are left null here; ResetContainer must run before the manager is used
        /// again.
        /// </summary>
        public static void Clear()
        {
            m_ContainerOrder = null;
            m_Container = null;
            OnConfigChanged = null;
        }

        public new static void ResetContainer()
        {
            ConfigManager.m_Container = new System.Collections.Generic.Dictionary<string, IConfigStorage>();
            ConfigManager.m_ContainerOrder = new System.Collections.Generic.List<IConfigStorage>();
        }

        /// <summary>
        /// NoInlining and NoOptimization keep the counter increment as a separate real call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public new static void IncrementResetCounter()
        {
            Frontend.VersionManager.ResetCounter += 1;
        }



    }

}
