/*
 * Declares a parameterless delegate type with no return value.
 */
namespace SyraLin.IAP
{
    public delegate void ChangeMethod();
}
