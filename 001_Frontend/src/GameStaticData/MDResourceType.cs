/*
 * Describes one resource type keyed by EResourceType: a localized name and description plus three
 * icon names. Each static getter looks the type up in MDMain.Instance.ResourceTypes afresh and
 * returns one field, or null when the type has no entry. MDMain must therefore be loaded before
 * any getter is called.
 */
namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("ResourceType")]
public class MDResourceType : MDCollectionItem<EResourceType>
{
    [Localize]
    public string DisplayName;

    [Localize]
    public string Description;

    public string Icon;

    /// <summary>
    /// IconSmall and IconLarge declare "" as their default but have no initializer, so a new
    /// instance holds null. Their getters return whatever the entry holds.
    /// </summary>
    [global::System.ComponentModel.DefaultValueAttribute("")]
    public string IconSmall;

    [global::System.ComponentModel.DefaultValueAttribute("")]
    public string IconLarge;
    
    /// <returns>Name of the resource</returns>
    public static string GetDisplayName(EResourceType _type)
    {
        // Each call repeats this lookup; nothing is cached between the getters.
        MDResourceType resourceType = MDMain.Instance.ResourceTypes.GetByKey(_type);
        
        // A missing key returns null rather than throwing, so callers must handle null.
        if(resourceType != null)
        {
            return resourceType.DisplayName;
        }
        
        return null;
    }
    
    /// <returns>Description of the resource</returns>
    public static string GetDescription(EResourceType _type)
    {
        MDResourceType resourceType = MDMain.Instance.ResourceTypes.GetByKey(_type);
        
        if(resourceType != null)
        {
            return resourceType.Description;
        }
        
        return null;
    }
    
    /// <returns>IconName of the resource</returns>
    public static string GetIcon(EResourceType _type)
    {
        // Icon has no DefaultValue, so the serializer always writes it.
        MDResourceType resourceType = MDMain.Instance.ResourceTypes.GetByKey(_type);
        
        if(resourceType != null)
        {
            return resourceType.Icon;
        }
        
        return null;
    }

    /// <returns>IconName of the resource</returns>
    public static string GetIconSmall(EResourceType _type)
    {
        MDResourceType resourceType = MDMain.Instance.ResourceTypes.GetByKey(_type);
        
        if(resourceType != null)
        {
            return resourceType.IconSmall;
        }
        
        return null;
    }
    
    /// <returns>IconName of the resource</returns>
    public static string GetIconLarge(EResourceType _type)
    {
        MDResourceType resourceType = MDMain.Instance.ResourceTypes.GetByKey(_type);
        
        if(resourceType != null)
        {
            return resourceType.IconLarge;
        }
        
        return null;
    }
}

/// <summary>
/// An amount of one resource type, used for costs and rewards.
/// </summary>
[global::System.Xml.Serialization.XmlTypeAttribute("ResourceAmount")]
public class MDResourceAmount : MDCollectionItem<EResourceType>
{
    /// <summary>
    /// A double, so amounts can be fractional.
    /// </summary>
    public double Amount;
}
}//namespace GameStaticData
