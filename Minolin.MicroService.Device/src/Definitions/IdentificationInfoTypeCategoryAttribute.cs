namespace Minolin.MicroService.Device.Definitions;

/// <summary>
/// Each identification type needs to have a category. Any category can be defined here and any identification
/// type is asigned a category. Use Exists flag of IdentificationInfoType to check if an identification
/// of this identification type, must have an identification for the attendee. If true the value is
/// being checked for uniqueness and it is checked on limits of the device attaced to the identification type
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public class IdentificationInfoTypeCategoryAttribute : Attribute
{
    /// <summary>
    /// Defines identification info type giving it an id and a description
    /// </summary>
    /// <param name="id">This cannont be 0</param>
    /// <param name="description">An non null description</param>
    /// <exception cref="ArgumentNullException">If description is null</exception>
    public IdentificationInfoTypeCategoryAttribute(byte id, string description)
    {
        // The documented non-zero rule for id is not enforced here; only a null description is
        // rejected.
        ID = id;
        Description = description ?? throw new ArgumentNullException(nameof(description));
    }

    public byte ID { get; }
    public string Description { get; }
}
