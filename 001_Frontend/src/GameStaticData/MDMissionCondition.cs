/*
 * Base for mission conditions. Each subclass passes its EMissionCondition to the protected
 * constructor, and GetMaxProgress returns 1 unless it is overridden.
 */
namespace GameStaticData {
public class MDMissionCondition
{
    /// <summary>
    /// XmlIgnore keeps this tag out of XML; it comes from the concrete subclass instead.
    /// </summary>
    [global::System.Xml.Serialization.XmlIgnoreAttribute()]
    public EMissionCondition    Condition;
    
    
    protected MDMissionCondition(EMissionCondition _eCondition)
    {
        Condition = _eCondition;
    }
    
    public virtual long GetMaxProgress()
    {
       return 1;
    }
}
}//namespace GameStaticData
