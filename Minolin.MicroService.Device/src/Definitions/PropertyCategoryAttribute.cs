using Minolin.MicroService.ServiceModel.Classes;
using Minolin.MicroService.ServiceModel.Interfaces;

namespace Minolin.MicroService.Device.Definitions;

/// <summary>
/// A device type might have need for an extensive collection of properties with complex scenarios.
/// This class is a way to make things simpler by assigning properties to categories and defining a hierarchy
/// among categories. This way the hardware or UI part of the software can easily configure itself based on
/// the categories and the hierarchy that exists between them
/// </summary>
public abstract class PropertyCategoryAttribute : Attribute
{
    private readonly IStringLocalizer? prvStringLocalizer;
    private readonly string prvNameKey;

    public PropertyCategoryAttribute(ushort parentID, ushort id, string name, Type resourceType)
    {
        // A parentID of 0 means "no parent", so 0 cannot be used as a real parent category ID.
        ParentID = parentID == 0 ? null : (ushort?)parentID;
        ID = id;
        prvNameKey = name ?? throw new ArgumentNullException(nameof(name));
        // When resourceType is null, Name falls back to the prefixed key itself.
        prvStringLocalizer = resourceType == null ? null : StringLocalizer.Create(resourceType);
    }

    /// <summary>
    /// To build a hierarchy of categories, each category may have a parent
    /// </summary>
    public ushort? ParentID { get; }

    public ushort ID { get; }
    /// <summary>
    /// The localized lookup is done on each read, and the raw key is returned if there is no
    /// localizer.
    /// </summary>
    public string Name => prvStringLocalizer?[prvNameKey] ?? prvNameKey;
}
