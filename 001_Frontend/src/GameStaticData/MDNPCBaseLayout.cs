using System.Collections.Generic;

namespace GameStaticData {
/// <summary>
/// The Width and Height members sit alongside Rows, which is stored as plain strings.
/// </summary>
[global::System.Xml.Serialization.XmlTypeAttribute("NPCBaseLayout")]
public class MDNPCBaseLayout : MDCollectionItem<ENPCBaseLayout>
{
    public int      Width;

    public int      Height;
    
    /// <summary>
    /// Each Row element becomes one string. The list is created up front, so it is empty rather
    /// than null when no rows are given.
    /// </summary>
    [global::System.Xml.Serialization.XmlArrayItemAttribute("Row")]
    public List<string> Rows = new List<string>();
    
    public MDNPCBaseLayout()
    {
    }
}

/// <summary>
/// One unit slot of a parsed NPC base layout, at (column, row).
/// </summary>
public class NPCBaseLayoutData
{
    public SyraLin.Math.IntVector2 Coord;

    public EUnitType eUnitType;

    public bool IsMultiSelection;
}
}//namespace GameStaticData
