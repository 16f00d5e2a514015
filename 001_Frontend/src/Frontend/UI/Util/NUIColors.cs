using Frontend.Data;
using Frontend.DataExtensions;
using GameStaticData;

namespace Frontend.UI.Util
{
  /// <summary>
  /// Offers helper functions to get colors in NUIs
  /// </summary>
  public static class NUIColors
  {
    /// <summary>
    /// Converts an asset type to the color used to display e.g. base assets
    /// </summary>
    /// <param name="_assetType">Asset type</param>
    /// <returns>Color used in NUI representation of asset</returns>
    public static string ConvertAssetTypeToColor(EAssetType _assetType)
    {
      // The returned strings are colour resource names in the NUI. Unmapped asset types return
      // null.
      switch (_assetType)
      {
        case EAssetType.Player1:
          return "FactionColorPlayer1";

        case EAssetType.Player2:
          return "FactionColorPlayer2";

        case EAssetType.Alliance1:
          return "FactionColorAlliance1";

        case EAssetType.Alliance2:
          return "FactionColorAlliance2";

        case EAssetType.AlliedAlliance:
          return "FactionColorAlliedAlliance";
        
        case EAssetType.EnemyAlliance:
          return "FactionColorEnemyAlliance";

        case EAssetType.NAP:
          return "FactionColorNAPAlliance";

        case EAssetType.NPC:
          return "FactionColorNPC";

        default:
          return null;
      }
    }

    /// <summary>
    /// Works out the faction relation from the own player's point of view, then maps it to a colour
    /// name.
    /// </summary>
    public static string GetFactionColor(long _iIdPlayer, long _iIdAlliance)
    {
      return ConvertAssetTypeToColor(DataManager.OwnPlayer.GetFactionAssetType(_iIdPlayer, _iIdAlliance));
    }
  }
}
