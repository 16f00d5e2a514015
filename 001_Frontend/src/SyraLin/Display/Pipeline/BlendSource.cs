/*
 * Lists blend factors: constants, source and destination colour or alpha with their one-minus
 * forms, and alpha saturate.
 */
namespace SyraLin.Display.Pipeline
{
    public enum BlendSource
    {
        Zero,
        One,
        SourceColor,
        OneMinusSourceColor,
        SourceAlpha,
        OneMinusSourceAlpha,
        DestinationAlpha,
        OneMinusDestinationAlpha,
        DestinationColor,
        OneMinusDestinationColor,
        SourceAlphaSaturate
    }
}
