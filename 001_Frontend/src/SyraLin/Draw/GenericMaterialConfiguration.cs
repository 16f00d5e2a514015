/*
 * Shared description from which GenericMaterial builds its pipelines: a texture count and one
 * PipelineConfig per render pass name. Each PipelineConfig names a template pipeline. Once
 * resolved against a created pipeline, it caches that pipeline's object-to-world slot, an alpha
 * texture slot and three mappings from instance data tags to pipeline parameter slots.
 */
using System.Collections.Generic;

using SyraLin.Display;
using SyraLin.Math.Base;

namespace SyraLin.Draw
{
    internal class GenericMaterialConfiguration
    {
        #region Members

        internal int m_TextureCount;

        /// <summary>
        /// Keyed by render pass name; GenericMaterial hashes the key with CRC32 to match the pass
        /// key given to Apply.
        /// </summary>
        internal Dictionary<string, PipelineConfig> m_Pipelines = new Dictionary<string, PipelineConfig>();

        #endregion
        #region Nested structures

        /// <summary>
        /// Pairs a pipeline parameter slot with the CRC32 tag that GenericMaterial.Apply looks up
        /// in the instance data layers.
        /// </summary>
        public struct ParameterMapping
        {
            public int m_TargetSlot;
            public uint m_SourceSlotTag;
            public ParameterMapping(int targetSlot, uint sourceSlotTag)
            {
                m_TargetSlot = targetSlot;
                m_SourceSlotTag = sourceSlotTag;
            }
        }

        public class PipelineConfig
        {
            public bool m_Resolved;
            public GenericMaterialTemplate.PipelineConfig m_Template;
            public int m_PositionParameter;
            public int[] m_TextureSlots;

            public ParameterMapping[] m_Mappings;

            public PipelineConfig(GenericMaterialTemplate.PipelineConfig template)
            {
                m_Resolved = false;
                m_Template = template;
                // -1 marks the slot as not yet resolved.
                m_PositionParameter = -1;
                m_TextureSlots = new int[1];
                m_Mappings = null;
            }

            public void Resolve(IPipelineConfiguration pipeline)
            {
                // Only the first call looks up slots; later calls with other pipelines keep the
                // first results.
                if (m_Resolved)
                {
                    return;
                }
                m_PositionParameter = pipeline.GetParameterSlot("ObjToWorld");
                m_TextureSlots[0] = pipeline.GetTextureSlot("AlphaTexture");
                m_Mappings = new ParameterMapping[3];
                m_Mappings[0] = new ParameterMapping(pipeline.GetParameterSlot("WorldToClip"), Crc32.FromString("WorldToClip"));
                m_Mappings[1] = new ParameterMapping(pipeline.GetParameterSlot("Alpha"), Crc32.FromString("Alpha"));
                // The bone matrices parameter takes its value from the instance tag SKBones, not
                // from a tag named after the parameter.
                m_Mappings[2] = new ParameterMapping(pipeline.GetParameterSlot("BoneMatrices"), Crc32.FromString("SKBones"));

                m_Resolved = true;
            }

        }
        #endregion


    }
}
