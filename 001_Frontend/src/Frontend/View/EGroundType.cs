namespace Frontend.View
{
    /// <summary>
    /// Ground materials of the terrain, in the order of the terrain generator's land cover table
    /// (row * 4 + column).
    /// </summary>
    public enum EGroundType : byte
    {
        Ground_Sand,
        Ground_Mud,
        Ground_Gravel,
        Ground_Cobble,
        Ground_Dust,
        Ground_RoughDust,
        Ground_Asphalt,
        Ground_Concrete,
        Ground_Pebbles,
        Ground_Rocky,
        Ground_Rock,
        Ground_Boulders,
        Ground_Lava,
        Ground_VolcanicArt,
        Ground_VolcanicRock,
        Ground_VolcanicShard
    }
}
