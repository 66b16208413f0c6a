// Stand-in for the maker's micro-service framework and core library (not served by any registry):
// the prefix attribute, the resource localizer and the authentication types.
using System.Resources;

namespace Minolin.MicroService.ServiceModel.Interfaces
{
    public interface IStringLocalizer
    {
        /// <summary>
        /// The resource text of the key, or null when it is missing.
        /// </summary>
        string? this[string key] { get; }
    }
}

namespace Minolin.MicroService.ServiceModel.Classes
{
    using Minolin.MicroService.ServiceModel.Interfaces;

    /// <summary>
    /// A prefix for the names of an enum's members.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Class)]
    public class PrefixAttribute(string prefix) : Attribute
    {
        public string Prefix { get; } = prefix;
    }

    /// <summary>
    /// Reads the strings of a resource class (a Resources.Designer type) by key.
    /// </summary>
    public class StringLocalizer : IStringLocalizer
    {
        private readonly ResourceManager prvResourceManager;

        private StringLocalizer(Type resourceType)
        {
            prvResourceManager = new ResourceManager(resourceType);
        }

        public static IStringLocalizer Create(Type resourceType) => new StringLocalizer(resourceType);

        public string? this[string key]
        {
            get
            {
                try
                {
                    return prvResourceManager.GetString(key);
                }
                catch (MissingManifestResourceException)
                {
                    return null;
                }
            }
        }
    }
}

namespace Minolin.Core.Definitions
{
    public enum AuthenticationType
    {
        Password,
        RFCard,
        Click,
        Unknown,
        Face
    }
}
