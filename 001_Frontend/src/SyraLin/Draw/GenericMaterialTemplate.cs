/*
 * Holds the name of the pipeline template that GenericMaterial passes to the device when it
 * creates the pipeline for a pass.
 */
namespace SyraLin.Draw
{
    internal class GenericMaterialTemplate
    {
        #region Nested structures

        public struct PipelineConfig
        {
            public string m_Name;
            public PipelineConfig(string name)
            {
                m_Name = name;
            }
        }
        #endregion
    }
}
