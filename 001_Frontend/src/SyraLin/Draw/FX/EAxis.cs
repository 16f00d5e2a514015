/*
 * Picks axis X, Y or Z, or None; the zero default is X.
 */
namespace SyraLin.Draw.FX
{
    public enum EAxis
    {
        X,
        Y,
        Z,
        None
    }
}
