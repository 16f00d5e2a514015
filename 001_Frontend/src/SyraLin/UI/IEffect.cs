namespace SyraLin.UI
{
    /// <summary>
    /// Engine side of a UI effect (implemented by Effect), returned by UIRender.CreateEffect and
    /// handed to the NUI as Magma.NUI.IEffect.
    /// </summary>
    public interface IEffect : Magma.NUI.IEffect
    {
    }
}
