using System.Reflection;
using System.Resources;

namespace Minolin.MicroService.Device.DataManagement;

/// <summary>
/// Represents an attribute that provides metadata for a plugin class, including its unique name and description.
/// </summary>
/// <remarks>Apply the PlugInAttribute to a class to specify its display name and a human-readable description
/// for use in plugin management, discovery, or documentation. If the specified name or description corresponds to a
/// resource key in the referenced assembly, the localized values are used where available; otherwise, the provided
/// values are returned as-is. This attribute can only be specified once per class and is not inherited by derived
/// classes.</remarks>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public class PlugInAttribute : Attribute
{
    private readonly string prvName;
    private readonly string prvDescription;

    /// <summary>
    /// Initializes a new instance of the PlugInAttribute class with the specified plug-in name and description.
    /// </summary>
    /// <param name="Name">The unique name of the plug-in. This value identifies the plug-in within the system and is used for registration and
    /// discovery.</param>
    /// <param name="description">A brief description of the plug-in's functionality. This value provides additional context for users or
    /// administrators.</param>
    public PlugInAttribute(string Name, string description)
    {
        prvName = Name;
        prvDescription = description;
        // Defaults to this library's own assembly, since an attribute cannot be told where it was
        // applied; the loader replaces it with the plug-in's assembly so lookups use that
        // assembly's resources.
        this.Assembly = System.Reflection.Assembly.GetExecutingAssembly();
    }

    /// <summary>
    /// Gets the localized name of the current object based on the specified assembly and resource manager.
    /// </summary>
    /// <remarks>If the private name or assembly is not set, or if the resource manager cannot find a localized
    /// string, the property returns the private name directly. This allows for fallback to the unformatted name when
    /// localization is unavailable.</remarks>
    public string Name
    {
        get
        {
            if (Assembly != null && !String.IsNullOrEmpty(prvName))
            {
                var name = Assembly.GetName()?.Name;
                if (!string.IsNullOrEmpty(name))
                {
                    // Resources are looked up under "<assembly name>.Properties.Resources", so a
                    // plug-in assembly must embed its strings under that base name for the text to
                    // be localized.
                    var resourceManager = new ResourceManager($"{name}.Properties.Resources", Assembly);
                    try
                    {
                        // The stored name is used as a resource key; any failure to find the
                        // resource set is caught below and the raw value is returned.
                        name = resourceManager.GetString(prvName);
                    }
                    catch
                    {
                        name = null;
                    }

                    // An empty localized string counts as missing, so the key text itself is
                    // returned instead.
                    if(!string.IsNullOrEmpty(name))
                        return name;
                }
            }

            return prvName;
        }
    }

    /// <summary>
    /// Gets the localized description associated with the current object, if available.
    /// </summary>
    /// <remarks>If the description or assembly information is unavailable, or if a localized string cannot
    /// be found, the property returns the fallback description specified in prvDescription. This property is useful for
    /// displaying internationalized descriptions in a culture-aware manner.</remarks>
    public string Description
    {
        get
        {
            if (Assembly != null && !String.IsNullOrEmpty(prvDescription))
            {
                var name = Assembly.GetName()?.Name;
                if (!string.IsNullOrEmpty(name))
                {
                    // Same lookup as Name, keyed by the stored description instead of the stored
                    // name.
                    var resourceManager = new ResourceManager($"{name}.Properties.Resources", Assembly);
                    try
                    {
                        name = resourceManager.GetString(prvDescription);
                    }
                    catch
                    {
                        name = null;
                    }

                    if (!string.IsNullOrEmpty(name))
                        return name;
                }
            }

            return prvDescription;
        }
    }

    /// <summary>
    /// Gets or sets the assembly that is associated with this instance.
    /// </summary>
    public Assembly Assembly { get; set; }
}
