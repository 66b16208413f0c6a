using System.Reflection;

namespace Minolin.MicroService.Device.DataManagement;

/// <summary>
/// Manages the lifecycle and interaction of plug-in components of type TypePlugIn within the application.
/// </summary>
public class Management<TypePlugIn>
{
    #region Variables
    private List<ManagementItem> prvPlugIns;
    #endregion

    #region Constructor Logic
    /// <summary>
    /// Initializes a new instance of the Management class and sets the plug-in path to the default database
    /// directory.
    /// </summary>
    public Management()
    {
        prvPlugIns = new List<ManagementItem>();
        // Plain concatenation works because BaseDirectory normally ends with a separator, giving
        // "<base>\Database".
        Path = AppDomain.CurrentDomain.BaseDirectory + "Database";
    }
    #endregion

    #region Property
    /// <summary>
    /// Gets or sets the file system path used for storing or retrieving application data.
    /// </summary>
    public string Path { get; set; }
    #endregion

    #region Indexers
    /// <summary>
    /// Get a name of PlugIn with a specific index
    /// </summary>
    /// <param name="index">Index to select</param>
    public string this[int index]
    {
        get
        {
            // Only the upper bound is checked; a negative index still throws from the list.
            if (index < prvPlugIns.Count)
            {
                return prvPlugIns[index].Name;
            }
            return null;
        }
    }

    /// <summary>
    /// Gets the number of items contained in the collection.
    /// </summary>
    public int Count
    {
        get
        {
            return prvPlugIns.Count;
        }
    }

    /// <summary>
    /// To get a management item of a custom type with the matching name.
    /// </summary>
    /// <param name="Name">The name of PlugIn can be access by this name</param>
    public ManagementItem this[string Name]
    {
        get
        {
            // Names are matched case-sensitively; if two plug-ins share a name, only the first
            // loaded one is found.
            return prvPlugIns.FirstOrDefault(p => p.Name == Name);
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Load plug ins to Management
    /// </summary>
    public async Task<int> Load()
    {
        // Returns the code as an int so callers compare it against Error values; an empty path
        // loads nothing.
        if (string.IsNullOrEmpty(Path))
        {
            return (int)Error.PathIsEmpty;
        }

        // Backslash and the platform's separator both end a folder, so the file-or-folder decision
        // depends on the last segment. Example: "C:\Plug\A.dll" gives "\A.dll" with the dot at 2,
        // so it is handled as a file.
        var IndexExtension = Path.LastIndexOfAny(new[] { '\\', System.IO.Path.DirectorySeparatorChar });
        string filename = Path.Substring(Math.Max(IndexExtension, 0));
        IndexExtension = filename.LastIndexOf('.');
        // The index must be above 0, and the segment keeps its leading separator, so a name that
        // only starts with a dot still has its dot past index 0 and is handled as a file; an
        // existing folder is a folder, dot or not.
        if (IndexExtension > 0 && !Directory.Exists(Path))
        {
            // File is a file name
            if (File.Exists(Path))
            {
                // The assembly is loaded into the default context and stays loaded; a call to Load
                // again adds the same plug-ins a second time because the list is never cleared.
                var assembly = Assembly.LoadFrom(Path);
                foreach (var type in assembly.DefinedTypes)
                {
                    var plugIn = type.GetCustomAttribute<PlugInAttribute>();
                    if (plugIn != null && !string.IsNullOrEmpty(plugIn.Name))
                    {
                        // Only concrete types that can be assigned to TypePlugIn are registered; a
                        // marked type that fails this check is skipped silently.
                        if (typeof(TypePlugIn).IsAssignableFrom(type.AsType()) &&
                            !type.IsAbstract)
                        {
                            // Points the attribute at the plug-in's own assembly before Name and
                            // Description are read, so their text comes from the plug-in's
                            // resources.
                            plugIn.Assembly = assembly;
                            prvPlugIns.Add(new ManagementItem(plugIn.Name, plugIn.Description, type.AsType()));
                            await Task.Delay(50);
                        }
                    }
                }
            }
        }
        else
        {
            // File is a directory
            if(Directory.Exists(Path))
            {
                // Only the top folder is searched; a file that is not a .NET assembly, such as a
                // native library, is skipped.
                var dynamicLibraries = Directory.EnumerateFiles(Path, "*.dll");
                foreach (var dynamicLibrary in dynamicLibraries)
                {
                    Assembly assembly;
                    try
                    {
                        assembly = Assembly.LoadFrom(dynamicLibrary);
                    }
                    catch (BadImageFormatException)
                    {
                        continue;
                    }
                    foreach (var type in assembly.DefinedTypes)
                    {
                        var plugIn = type.GetCustomAttribute<PlugInAttribute>();
                        if (plugIn != null && !string.IsNullOrEmpty(plugIn.Name))
                        {
                            if (typeof(TypePlugIn).IsAssignableFrom(type.AsType()) &&
                                !type.IsAbstract)
                            {
                                plugIn.Assembly = assembly;
                                prvPlugIns.Add(new ManagementItem(plugIn.Name, plugIn.Description, type.AsType()));
                                await Task.Delay(50);
                            }
                        }
                    }
                }
            }
        }
        // Success is returned even when the path does not exist or no plug-ins are found; check
        // Count to tell them apart.
        return (int)Error.Success;
    }
    #endregion

    #region IEnumerable
    public IEnumerable<ManagementItem> Items
    {
        get { return prvPlugIns; }
    }
    /// <summary>
    /// Represents an item managed by the management system, encapsulating its name, description, type, and singleton
    /// instance.
    /// </summary>
    /// <remarks>ManagementItem is typically used to register and retrieve application-managed services or
    /// plug-ins. The singleton instance is created on demand and remains consistent for the lifetime of the
    /// ManagementItem. This class is not thread-safe; concurrent access to Create may result in multiple instances
    /// being created.</remarks>
    public class ManagementItem
    {
        #region Variables
        string prvName;
        string prvDescription;
        Type prvPlugInType;
        TypePlugIn prvInstance;
        #endregion

        #region Constructor Logic
        /// <summary>
        /// Initializes a new instance of the ManagementItem class with the specified name, description, and plug-in type.
        /// </summary>
        /// <param name="name">The unique name used to identify this management item. Cannot be null or empty.</param>
        /// <param name="description">A descriptive string that explains the purpose or function of this management item.</param>
        /// <param name="plugInType">The type of plug-in that this management item manages. Must be a type that can be instantiated by the system.</param>
        internal ManagementItem(string name, string description, Type plugInType)
        {
            prvName = name;
            prvDescription = description;
            prvPlugInType = plugInType;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the name of the plug-in.
        /// </summary>
        public string Name
        {
            get { return prvName; }
        }
        /// <summary>
        /// Gets the description of the plugin.
        /// </summary>
        public string Description
        {
            get { return prvDescription; }
        }

        /// <summary>
        /// Gets the type of the plug-in associated with this instance.
        /// </summary>
        public Type PlugInType
        {
            get { return prvPlugInType; }
        }

        /// <summary>
        /// Gets the singleton instance of the plug-in, or the default value if it has not been created yet.
        /// </summary>
        public TypePlugIn Instance
        {
            get { return prvInstance; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Create instance of plugin
        /// Creates and returns the singleton instance of the plug-in if it does not already exist.
        /// </summary>
        /// <returns>TypePlugIn</returns>
        public TypePlugIn Create()
        {
            // Activator needs a public parameterless constructor; the check is not locked, so two
            // threads may each create an instance.
            if (prvInstance == null)
                prvInstance = (TypePlugIn)Activator.CreateInstance(prvPlugInType);
            return prvInstance;
        }
        #endregion
    }
    #endregion
}
