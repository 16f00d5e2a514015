/*
 * Stores two fixed-point math constants, ShiftAmount and PI, and derives three more from their
 * current values on each read. The derived properties are XmlIgnore'd, so only the two stored
 * values travel through XML.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("MathValues")]
public class MDMathValues
{
    [global::System.ComponentModel.DefaultValueAttribute(9)]
    public int ShiftAmount = 9;
    
    [global::System.ComponentModel.DefaultValueAttribute(1608)]
    public int PI = 1608;
    
    
    [global::System.Xml.Serialization.XmlIgnoreAttribute()]
    public int PI_2
    {
        get
        {
            // With PI at 1608 this returns 3216.
            return PI * 2;
        }
    }
    
    [global::System.Xml.Serialization.XmlIgnoreAttribute()]
    public int PI_HALF
    {
        get
        {
            // Uses integer division: 1608 gives 804, and an odd PI drops its remainder.
            return PI / 2;
        }
    }
    
    [global::System.Xml.Serialization.XmlIgnoreAttribute()]
    public int ShiftMultiplier
    {
        get
        {
            // With ShiftAmount at 9 this is 512. C# masks an int shift count to its low five bits,
            // so 32 gives 1 and 31 gives int.MinValue.
            return 1 << ShiftAmount;
        }
    }
}
}//namespace GameStaticData
