/*
 * Declares an empty marker attribute that carries no data of its own.
 */
namespace IxraNia.Shared.Attributes
{
    public class ExpandableObjectAttribute : System.Attribute
    {
    }
}
