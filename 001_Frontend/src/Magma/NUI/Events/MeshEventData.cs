/*
 * Wraps a single phase name string in a value type.
 */
namespace Magma.NUI.Events
{
    public struct MeshEventData
    {
        public string PhaseName;
    }
}
