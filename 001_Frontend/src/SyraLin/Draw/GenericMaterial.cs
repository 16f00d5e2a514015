/*
 * Material that picks a pipeline for each render pass and fills its parameters from the draw's
 * instance data. The constructor creates one pipeline for each pass named in the shared
 * configuration. It keys that pipeline by the CRC32 of the pass name and has the configuration
 * resolve the pipeline's slots. Apply finds the pipeline for the requested pass, sets the
 * object-to-world matrix and the mapped instance values, and binds it on the device context. A
 * false result means the material has no pipeline for that pass.
 */
using System.Collections.Generic;

using SyraLin.Display;
using SyraLin.Math;
using SyraLin.Math.Base;

namespace SyraLin.Draw
{
    public class GenericMaterial : IMaterial
    {
        #region Members

        GenericMaterialConfiguration m_Config;
        /// <summary>
        /// One entry per pass name in the configuration; Apply searches them linearly by pass key.
        /// </summary>
        PipelineData[] m_Pipelines;
        ITexture[] m_Textures;
        string[] m_TexturePaths;

        protected class PipelineData
        {
            public IPipelineConfiguration m_Pipeline;
            internal GenericMaterialConfiguration.PipelineConfig m_Config;
            public uint m_PassKey;
        }
        #endregion

        internal GenericMaterial(IDevice device, GenericMaterialConfiguration config)
        {
            m_Config = config;

            // With no textures configured, the texture arrays stay null.
            if (m_Config.m_TextureCount > 0)
            {
                m_Textures = new ITexture[m_Config.m_TextureCount];
                m_TexturePaths = new string[m_Config.m_TextureCount];
            }

            m_Pipelines = new PipelineData[m_Config.m_Pipelines.Count];
            int pipelineIndex = 0;
            foreach (KeyValuePair<string, GenericMaterialConfiguration.PipelineConfig> v in m_Config.m_Pipelines)
            {
                m_Pipelines[pipelineIndex] = new PipelineData();
                m_Pipelines[pipelineIndex].m_PassKey = Crc32.FromString(v.Key);
                m_Pipelines[pipelineIndex].m_Config = v.Value;
                m_Pipelines[pipelineIndex].m_Pipeline = device.CreatePipelineConfiguration(v.Value.m_Template.m_Name);
                // Resolve does its work only the first time for a given PipelineConfig, so later
                // materials built from the same configuration, clones included, reuse the slots
                // found on the first pipeline.
                v.Value.Resolve(m_Pipelines[pipelineIndex].m_Pipeline);
                ++pipelineIndex;
            }
        }
        #region Interface Members

        public bool Apply(uint renderPass, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
        {
            PipelineData pipelineData = null;
            // If two pass names hash to the same key, the first one in dictionary order wins.
            for (int i = 0; i < m_Pipelines.Length; ++i)
            {
                if (m_Pipelines[i].m_PassKey == renderPass)
                {
                    pipelineData = m_Pipelines[i];
                    break;
                }
            }
            if (pipelineData == null)
            {
                return false;
            }

            // m_PositionParameter is the ObjToWorld slot that Resolve found.
            pipelineData.m_Pipeline.SetParameter(pipelineData.m_Config.m_PositionParameter, position.Matrix);

            if (pipelineData.m_Config.m_Mappings != null)
            {
                foreach (GenericMaterialConfiguration.ParameterMapping mapping in pipelineData.m_Config.m_Mappings)
                {
                    // Layers are scanned from last to first, and the first layer that has the tag
                    // wins, so later layers override earlier ones: with [scene, node] both holding
                    // Alpha, the node's value is used. A tag found in no layer is not set on this
                    // call.
                    for (int logicalLayerIndex = instanceData.Length - 1; logicalLayerIndex >= 0; --logicalLayerIndex)
                    {
                        IInstanceData currData = instanceData[logicalLayerIndex];
                        if (currData == null)
                        {
                            continue;
                        }
                        int srcSlot = currData.GetSlotByTag(mapping.m_SourceSlotTag);
                        if (srcSlot != -1)
                        {
                            pipelineData.m_Pipeline.SetParameter(mapping.m_TargetSlot, currData.GetValue(srcSlot));
                            break;
                        }
                    }
                }
            }
            deviceContext.SetPipelineConfiguration(pipelineData.m_Pipeline);
            return true;
        }

        /// <summary>
        /// slot must be below the configured texture count.
        /// </summary>
        public void SetTexture(int slot, ITexture texture)
        {
            m_Textures[slot] = texture;
            m_TexturePaths[slot] = null;
        }

        public void SetByHashId(uint tag, object value)
        {
        }

        public int GetTextureSlotByHash(uint tag)
        {
            return 0;
        }

        /// <summary>
        /// Same configuration, own pipelines; the textures are shared.
        /// </summary>
        public IMaterial Clone(ResourceManager manager)
        {
            GenericMaterial clone = new GenericMaterial(manager.Device, m_Config);
            if (m_Textures != null)
            {
                for (int i = 0; i < m_Textures.Length; ++i)
                {
                    clone.m_Textures[i] = m_Textures[i];
                    clone.m_TexturePaths[i] = m_TexturePaths[i];
                }
            }
            return clone;
        }

        #endregion
    }
}
