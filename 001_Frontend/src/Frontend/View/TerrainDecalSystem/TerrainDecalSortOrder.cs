/*
 * Values step by 1000. An offset under 1000 added to one layer, such as Ground + 500 = 2500, stays
 * below the next layer, Shadow at 3000.
 */
namespace Frontend.View.TerrainDecalSystem
{
    public enum TerrainDecalSortOrder
    {
        Bottom          =    0,
        Terrain         = 1000,
        Ground          = 2000,
        Shadow          = 3000,
        Selection       = 4000,
        Top             = 5000
    }
}
