using System.Collections.Generic;
using System.IO;

using SyraLin.Display;
using SyraLin.Math;
using SyraLin.Storage;

namespace SyraLin.Draw
{
    /// <summary>
    /// Material file shared by every mesh that names it. The file (little endian, strings as
    /// BinaryWriter writes them) holds: the material factory name; an int count of textures, each
    /// a uint tag and a path relative to the file; an int count of parameters, each a uint tag, a
    /// byte type (0 float, 1 Vector2, 2 Vector3, 3 Vector4, 4 int, 5 bool) and its value.
    /// </summary>
    internal class MaterialResource
    {
        protected struct ResourceUser
        {
            private ResourceManager.MaterialResourceLoaded m_Loaded;
            private object m_Context;

            public ResourceUser(ResourceManager.MaterialResourceLoaded loaded, object context)
            {
                m_Loaded = loaded;
                m_Context = context;
            }

            public void Update(MaterialResource material)
            {
                m_Loaded(material, m_Context);
            }
        }

        /// <summary>
        /// Runs with the device: the material's pipelines are created here.
        /// </summary>
        protected class MaterialJob : ResourceManager.IResourceUpdateJob
        {
            private MaterialResource m_Resource;
            private IMemoryBlock m_Data;

            public MaterialJob(MaterialResource resource, IMemoryBlock data)
            {
                m_Resource = resource;
                m_Data = data;
            }

            public void Execute(IDevice device)
            {
                using (BinaryReader reader = new BinaryReader(m_Data.GetStream()))
                {
                    m_Resource.Create(device, reader);
                }
                m_Data.Dispose();
                m_Resource.FinishLoading();
            }
        }

        protected ResourceManager m_Manager;
        protected string m_Path;
        protected IMaterial m_Material;
        protected ulong m_ResourceSets;
        protected List<ResourceUser> m_User;
        protected List<TextureResource> m_Textures = new List<TextureResource>();

        public MaterialResource(string path, ResourceManager manager)
        {
            m_Path = path;
            m_Manager = manager;

            Storage.Manager.Load(path, MaterialLoaded);
        }

        public IMaterial Material
        {
            get { return m_Material; }
        }

        /// <summary>
        /// Called at once when the material is already there, else when it is.
        /// </summary>
        public void AddUser(ResourceManager.MaterialResourceLoaded loaded, object context)
        {
            if (m_Material == null)
            {
                if (m_User == null)
                {
                    m_User = new List<ResourceUser>();
                }
                m_User.Add(new ResourceUser(loaded, context));
                return;
            }
            loaded(this, context);
        }

        /// <summary>
        /// The material's textures belong to every set of the meshes that use it.
        /// </summary>
        public void AddResourceSets(ulong mask)
        {
            m_ResourceSets |= mask;
            foreach (TextureResource texture in m_Textures)
            {
                texture.AddResourceSets(m_ResourceSets);
            }
        }

        protected void Create(IDevice device, BinaryReader reader)
        {
            string basePath = Storage.Manager.GetBasePath(m_Path);
            string factoryName = reader.ReadString();
            IMaterial material = MaterialFactory.CreateMaterial(device, factoryName);
            if (material == null)
                throw new InvalidDataException("No material factory '" + factoryName + "': " + m_Path);

            int textureCount = reader.ReadInt32();
            for (int i = 0; i < textureCount; ++i)
            {
                int slot = material.GetTextureSlotByHash(reader.ReadUInt32());
                string path = Storage.Manager.Combine(basePath, reader.ReadString());
                if (slot == -1 || !m_Manager.LoadTextureResource(path, delegate(TextureResource t, object c)
                    {
                        material.SetTexture((int)c, t != null ? t.Texture : null);
                    }, slot, m_ResourceSets, ResourceManager.ETextureFormat.Default))
                    continue;

                m_Textures.Add(m_Manager.m_Textures[path[0] == '@' ? path : Storage.Manager.Normalize(path)]);
            }

            int parameterCount = reader.ReadInt32();
            for (int i = 0; i < parameterCount; ++i)
            {
                uint tag = reader.ReadUInt32();
                object value;
                switch (reader.ReadByte())
                {
                    case 0: value = reader.ReadSingle(); break;
                    case 1: value = new Vector2(reader.ReadSingle(), reader.ReadSingle()); break;
                    case 2: value = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()); break;
                    case 3: value = new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()); break;
                    case 4: value = reader.ReadInt32(); break;
                    default: value = reader.ReadBoolean(); break;
                }
                material.SetByHashId(tag, value);
            }

            m_Material = material;
        }

        private void FinishLoading()
        {
            m_Manager.MaterialResourceDone();

            if (m_User != null && m_Material != null)
            {
                foreach (ResourceUser user in m_User)
                {
                    user.Update(this);
                }
            }
            m_User = null;
        }

        protected void MaterialLoaded(string _sourcePath, IMemoryBlock _data)
        {
            if (_data != null)
            {
                m_Manager.AddResourceUpdateJob(new MaterialJob(this, _data));
            }
            else
            {
                // Users stay unanswered: a mesh without its material never becomes ready.
                FinishLoading();
                throw new FileNotFoundException("No Material Data: " + (_sourcePath ?? "(null)"));
            }
        }
    }
}
