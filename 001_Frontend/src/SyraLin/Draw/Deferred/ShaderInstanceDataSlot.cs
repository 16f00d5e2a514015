namespace SyraLin.Draw.Deferred
{
    /// <summary>
    /// Layers of the instance data array a drawable gets in Draw (see NodeList.DrawAll).
    /// </summary>
    public enum ShaderInstanceDataSlot
    {
        Global = 0,
        View = 1,
        Scene = 2,
        Node = 3,
        Count = 4,
    }
}
