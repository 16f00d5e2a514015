using Frontend.View.ViewEffects;

namespace Frontend.View.TerrainDecalSystem.Effects
{
    /// <summary>
    /// The type of a terrain decal effect.
    /// </summary>
    public enum ETerrainDecalEffectType
    {
        /// <summary>
        /// Property of a decal that an effect animates.
        /// </summary>
        Fade,
        Scale,
        Position,
        Rotation,
        Texture,
    }
}
