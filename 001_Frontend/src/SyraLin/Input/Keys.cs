namespace SyraLin.Input
{
    /// <summary>
    /// Key codes carried in the Data of keyboard events. Letters and space use their ASCII codes;
    /// modifier flags are ORed above them (Shift 65536, Alt 262144, see Android.Keyboard.GetKeys).
    /// </summary>
    public enum Keys
    {
        Enter = 13,
        Space = 32,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M,
        N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }
}
