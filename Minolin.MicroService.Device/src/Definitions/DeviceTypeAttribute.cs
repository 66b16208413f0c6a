using Minolin.MicroService.ServiceModel.Classes;
using Minolin.MicroService.ServiceModel.Interfaces;

namespace Minolin.MicroService.Device.Definitions;

/// <summary>
/// This attribute specifies a defice type to the micro service assembly
/// </summary>
/// <param name="typeID">The type id of the device. cannot be 0</param>
/// <param name="name">Name of the device type</param>
/// <exception cref="ArgumentException">If typeID is + 0</exception>
/// <remarks>
/// A device can be attached to this assembly only if 
/// + It has a unique DeviceID which is not used in any other device type ( regardless of local or foreign )
/// + It has a unique Name which is not used in any other device type ( regardless of local or foreign )
/// + It has a set of device properties ( defined with DeviceProperty class )
/// + If it has Foreign = false, then it must have a set of current device settings (CurrentDeviceSetting to be exact)
/// 
/// </remarks>
[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
public sealed class DeviceTypeAttribute : Attribute
{
    private readonly IStringLocalizer? prvStringLocalizer;
    private readonly string? prvName;

    /// <summary>
    /// The parallel arrays are stored as given, with no check on their lengths, on null, or that
    /// they line up with each other.
    /// </summary>
    public DeviceTypeAttribute(byte typeID, string name, Type resourceType, uint maxUserCount, IdentificationType[] identificationTypes, byte[] identificationTypeCategories, uint[] maxCounts, byte[] maxCountPerAttendee, IdentificationMode[] identificationModes)
    {
        // Zero is rejected here, so a type ID of 0 can be kept free as a marker; GetSchema treats
        // 0 as "no device type".
        if (typeID == 0)
        {
            throw new ArgumentException("Must be non-zero", nameof(typeID));
        }

        TypeID = typeID;
        // Name is required, but resourceType may be null, and then Name returns this raw key
        // unchanged.
        prvName = name ?? throw new ArgumentNullException(nameof(name));
        if (resourceType != null)
        {
            // The localizer is built once per attribute instance, and the Name getter looks the
            // key up again on every read.
            prvStringLocalizer = StringLocalizer.Create(resourceType);
        }

        IdentificationTypeCategories = identificationTypeCategories;
        MaxUserCount = maxUserCount;
        MaxCounts = maxCounts;
        MaxCountPerAttendee = maxCountPerAttendee;
        IdentificationTypes = identificationTypes;
        IdentificationModes = identificationModes;
    }

    /// <summary>
    /// ID of the device type
    /// </summary>
    public byte TypeID { get; }

    /// <summary>
    /// Name of the device type
    /// </summary>
    public string Name => prvStringLocalizer?[prvName!] ?? prvName!;

    /// <summary>
    /// Identification methods that this device can have as its identification. Each devie can have more than one method of Indentification
    /// </summary>
    public IdentificationType[] IdentificationTypes { get; set; }

    /// <summary>
    /// Specifies a valid identification type category for each of the IdentificationTypes of this device.
    /// When list of indentification types are specified, each identificatuion type has a category. The category
    /// is used to decide whether the indentification type should have an identification or not
    /// </summary>
    public byte[] IdentificationTypeCategories { get; set; }

    /// <summary>
    /// Maximum count of current device settings of this device type regardless of attendee
    /// Array size must be equal to the number of current settings.
    /// Each current setting with an item in this array, has a max count equal to that item
    /// </summary>
    public uint[] MaxCounts { get; set; }

    /// <summary>
    /// Maximum count of current device settings of this device type for each attendee
    /// Array size must be equal to the number of current settings.
    /// Each current setting with an item in this array, has a max count equal to that item
    /// </summary>
    public byte[] MaxCountPerAttendee { get; set; }

    /// <summary>
    /// Maximum number of attendees that can be added to this device type.
    /// Note that if a device is Foreign then the value is irrelevant
    /// If a device is not Foreign and is zero, it means unlimited
    /// </summary>
    public uint MaxUserCount { get; set; }

    /// <summary>
    /// If a particular attendee identification type is used for this device type, it needs to have a mode id the be used to authenicate the attendee ( not 0 means able to set a mode)
    /// </summary>
    public IdentificationMode[] IdentificationModes { get; set; }
}
