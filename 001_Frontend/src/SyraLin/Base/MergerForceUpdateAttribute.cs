/*
 * Declares an empty marker attribute that carries no data or behavior.
 */
namespace SyraLin.Base
{
    public class MergerForceUpdateAttribute : System.Attribute
    {
    }
}
