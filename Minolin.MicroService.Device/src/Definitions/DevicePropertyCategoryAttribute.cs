/*
 * Declares four assembly-level category attributes that differ only in the prefix each adds to the
 * category name before passing it to PropertyCategoryAttribute. The base stores the prefixed name
 * as a localization key, so each group's categories are looked up under their own keys. A parentID
 * of 0 becomes a null ParentID, which marks a root category.
 */
namespace Minolin.MicroService.Device.Definitions;

/// <summary>
/// AllowMultiple lets one assembly declare a whole hierarchy of categories.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
public sealed class DevicePropertyCategoryAttribute : PropertyCategoryAttribute
{
    /// <summary>
    /// Example: name "General" gives the key "Device_Cat_General". Name returns the localized text
    /// for that key, or the key itself when no resourceType was given or the lookup yields null.
    /// </summary>
    public DevicePropertyCategoryAttribute(ushort parentID, ushort id, string name, Type resourceType) : base(parentID, id, "Device_Cat_" + name, resourceType)
    {

    }
}

[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
public sealed class DeviceSettingPropertyCategoryAttribute : PropertyCategoryAttribute
{
    public DeviceSettingPropertyCategoryAttribute(ushort parentID, ushort id, string name, Type resourceType) : base(parentID, id, "DeviceSetting_Cat_" + name, resourceType)
    {

    }
}

[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
public sealed class AttendeePropertyCategoryAttribute : PropertyCategoryAttribute
{
    public AttendeePropertyCategoryAttribute(ushort parentID, ushort id, string name, Type resourceType) : base(parentID, id, "Attendee_Cat_" + name, resourceType)
    {

    }
}

[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
public sealed class DeviceInfoPropertyCategoryAttribute : PropertyCategoryAttribute
{
    /// <summary>
    /// Each prefix must stay distinct, so that equal names in different groups map to different
    /// keys.
    /// </summary>
    public DeviceInfoPropertyCategoryAttribute(ushort parentID, ushort id, string name, Type resourceType) : base(parentID, id, "DeviceInfo_Cat_" + name, resourceType)
    {

    }
}
