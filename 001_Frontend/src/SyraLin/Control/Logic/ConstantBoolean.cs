/*
 * Supplies fixed true and false producers for boolean delegates.
 */
namespace SyraLin.Control.Logic
{
    public class ConstantBoolean
    {
        public static bool True()
        {
            return true;
        }

        public static bool False()
        {
            return false;
        }
    }
}
