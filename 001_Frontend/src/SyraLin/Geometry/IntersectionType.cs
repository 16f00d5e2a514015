/*
 * Classifies a test result as In, On or Out; In is default.
 */
namespace SyraLin.Geometry
{
    public enum IntersectionType
    {
        In,
        On,
        Out
    }
}
