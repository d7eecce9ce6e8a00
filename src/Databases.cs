using Vector.CANalyzer.DatabaseUtils;
using Vector.CANoe.SystemVariables;
using Vector.CANoe.SystemVariables.Persistency;
using System;
using System.Collections.Generic;
using Vector.ParameterServer;
using Vector.Diagnostics;
using Vector.CANalyzer.Serialization;
using ISystemVariablesManager = Vector.CANoe.SystemVariables.ISystemVariablesManager;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Helpers for conversion between types
    /// </summary>
    internal static class ConversionUtils
    {
        /// <summary>
        /// Mapping from type Type to SymbolVariableType
        /// </summary>
        public static readonly Dictionary<Type, SymbolVariableType> TypeToVariableType = new Dictionary<Type, SymbolVariableType>() 
        { 
            { typeof(int), SymbolVariableType.Int32 },
            { typeof(uint), SymbolVariableType.Int32 },
            { typeof(long), SymbolVariableType.Int64 },
            { typeof(ulong), SymbolVariableType.Int64 },
            { typeof(double), SymbolVariableType.Double },
            { typeof(string), SymbolVariableType.String },
            { typeof(byte[]), SymbolVariableType.Array }, 
            { typeof(object), SymbolVariableType.Unknown } 
        };
    }

    /// <summary>
    /// Provides access to the databases of DBLibAccess
    /// </summary>
    /// <remarks>This class will be exposed to the configured objects that have to implement the database context interface</remarks>
    public class Databases : IDataBaseContext
    {
        private static Databases sInstance;
        
        // SVManager, diagnostic description and parameter server manager are created in the constructor. This is necessary to allow them to be used without the need for explicitly opening them
        private readonly SystemVariablesManager mSVManager; // System variable manager
        private readonly SVDefinitionsChange mSVDefinitionsChange;

        private readonly DiagnosticDescriptionManager mDiagnosticManager; // Diagnostics manager
        private readonly DiagDescriptionsChange mDiagDescriptionsChange;

        private readonly ParameterServerScopeManager mParameterManager; // Parameter server manager
        private readonly ParameterScopeChange mParameterScopeChange;


        private DBLibAccess mDBLibAccess;               // The database accessor instance

        private DatabasePriorChange mDBPriorChange = new DatabasePriorChange(null);      // Proxy for all database change notifications, let's initialize with null

        private IStandaloneTraceItemsManager mTraceItemsManager;    // Helps to find trace items
        private TraceItemsChange mTraceItemChange;

        /// <summary>
        /// Gets the default instance of the databases
        /// </summary>
        public static Databases DefaultContext
        {
            // The default instance is created lazily on first access, without locking.
            get { return sInstance ?? (sInstance = new Databases()); }
        }

        /// <summary>
        /// Gets or sets the instance of the DBLibAccess
        /// </summary>
        public DBLibAccess DBLibAccess 
        { 
            get 
            { 
                return mDBLibAccess; 
            } 
            set 
            { 
                mDBLibAccess = value;
                // The proxy is always non-null because the field starts with a proxy over null;
                // the old one is disposed so it stops listening to the previous database access
                // object.
                if (mDBPriorChange != null)
                {
                    mDBPriorChange.Dispose(); // Release old connection to event source
                }
                mDBPriorChange = new DatabasePriorChange(mDBLibAccess); 
            } 
        }

        /// <summary>
        /// Gets the proxy for all change prior notifications of the DBLibAccess object
        /// </summary>
        public IEventProxy<IDatabaseChangePriorClient> DBPriorChange { get { return mDBPriorChange; } }

        /// <summary>
        /// Gets or sets the network names used in the simulation set up
        /// </summary>
        public SimSetupNetworkNames SimSetupNetworkNames {get;set;}

        /// <summary>
        /// Gets the system variables manager
        /// </summary>
        public IStandaloneSVManager SVManager { get { return mSVManager; } }

        /// <summary>
        /// Gets the instance to connect a client to system variable change notifications
        /// </summary>
        public IEventProxy<ISVDefinitionChangeClient> SVPriorChange { get { return mSVDefinitionsChange; } }

        /// <summary>
        /// Gets the diagnostic manager
        /// </summary>
        public IStandaloneDiagnosticManager DiagnosticManager { get { return mDiagnosticManager; } }

        /// <summary>
        /// Gets the instance for connecting clients to the DiagnosticDescriptionsChanged event
        /// </summary>
        public IEventProxy<IDiagDescriptionsChangeClient> DiagnosticsDescriptionChange { get { return mDiagDescriptionsChange; } }

        /// <summary>
        /// Gets the parameter manager
        /// </summary>
        public IStandaloneParameterManager ParameterManager { get { return mParameterManager; } }

        /// <summary>
        /// Gets the instance for connecting clients to the ParameterScopeChanged event
        /// </summary>
        public IEventProxy<IParameterScopeChangeClient> ParameterScopeChange { get { return mParameterScopeChange; } }

        /// <summary>
        /// Constructor
        /// </summary>
        private Databases()
        {
            // Each change proxy is built right after its manager and takes it as its event source,
            // so the proxies exist as soon as the singleton does.
            mParameterManager = new ParameterServerScopeManager();
            mParameterScopeChange = new ParameterScopeChange(mParameterManager);
            mSVManager = new SystemVariablesManager();
            mSVDefinitionsChange = new SVDefinitionsChange(mSVManager);
            mDiagnosticManager = new DiagnosticDescriptionManager();
            mDiagDescriptionsChange = new DiagDescriptionsChange(mDiagnosticManager);
        }

        /// <summary>
        /// Gets or sets the standalone trace items manager
        /// </summary>
        public IStandaloneTraceItemsManager TraceItemsManager
        {
            get
            {
                return mTraceItemsManager;
            }
            set
            {
                mTraceItemsManager = value;
                // The first assignment finds no proxy to dispose; TraceItemsChange stays null
                // until this setter runs.
                if (mTraceItemChange != null)
                {
                    mTraceItemChange.Dispose();
                }
                mTraceItemChange = new TraceItemsChange(mTraceItemsManager);
            }
        }

        /// <summary>
        /// Provides a proxy to connect trace item change clients
        /// </summary>
        public IEventProxy<ITraceItemChangeClient> TraceItemsChange { get { return mTraceItemChange; } }
    }

    #region The system variables manager

    /// <summary>
    /// Tree to use for inverse path management of variables and namespaces
    /// </summary>
    internal class PathElementCount
    {
        private readonly Dictionary<string, PathElementCount> mParentElements;

        /// <summary>
        /// Gets or sets the count of how often this element is referenced
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Gets the parent element
        /// </summary>
        public Dictionary<string, PathElementCount> ParentElements { get { return mParentElements; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public PathElementCount()
        {
            // A new node starts at 1 because it is created for the path that first references it.
            Count = 1;
            mParentElements = new Dictionary<string, PathElementCount>();
        }
    }

    /// <summary>
    /// Helper to do a bottom to top lookup within the paths of variables and namespaces
    /// </summary>
    internal class InversePathMap
    {
        /// <summary>
        /// Adds a new path to the inverse path map
        /// </summary>
        /// <param name="path"></param>
        public void AddPath(string path)
        {
            // Empty entries are dropped, so a leading "::" or doubled separators do not create
            // empty elements.
            string[] elements = path.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, PathElementCount> currentMap = mFirstElements;
            // Walking from the last element backwards increments the count of every node on the
            // path; for example adding "A::X" and "B::X" gives X a count of 2 with parents A and
            // B, each counting 1.
            for (int i = elements.Length - 1; i >= 0; i--)
            {
                string key = elements[i];
                if (currentMap.ContainsKey(key))
                {
                    PathElementCount currentCount = currentMap[key];
                    ++currentCount.Count;
                    currentMap = currentCount.ParentElements;
                }
                else
                {
                    PathElementCount newCount = new PathElementCount();
                    currentMap[key] = newCount;
                    currentMap = newCount.ParentElements;
                }
            }
        }

        /// <summary>
        /// Removes a path from the inverse path map
        /// </summary>
        /// <param name="path"></param>
        public void RemovePath(string path)
        {
            string[] elements = path.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
            // Removal must use the same element split as AddPath so every count it incremented is
            // decremented again.
            RemovePathElements(elements, elements.Length - 1, mFirstElements);
        }

        /// <summary>
        /// Clears this path map
        /// </summary>
        public void Clear()
        {
            mFirstElements.Clear();
        }

        /// <summary>
        /// Gets a unique name with minimum config for a path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetUniqueName(string path)
        {
            // The lookup is resolved from the last element backwards, adding preceding elements
            // only while the current node is shared.
            string[] elements = path.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
            return FindUniqueElementName(elements, elements.Length - 1, mFirstElements);
        }

        /// <summary>
        /// The first level of the inverse path map
        /// </summary>
        private readonly Dictionary<string, PathElementCount> mFirstElements = new Dictionary<string, PathElementCount>();

        /// <summary>
        /// Finds the unique element name in current part of the inverse path map
        /// </summary>
        /// <param name="elements">Elements to search in</param>
        /// <param name="index">Index to get to the next elements</param>
        /// <param name="currentMap">Current part of the inverse map to search in</param>
        /// <returns>Returns the unique element name. If the element could not be found, the emtpy string is returned</returns>
        private static string FindUniqueElementName(string[] elements, int index, Dictionary<string, PathElementCount> currentMap)
        {
            if (index >= 0 && elements.Length > 0)
            {
                string currentElement = elements[index];
                if (currentMap.ContainsKey(currentElement))
                {
                    PathElementCount currentCount = currentMap[currentElement];
                    string result = string.Empty;
                    // A count above 1 means several registered paths end this way, so the next
                    // preceding element is added; with "A::X" and "B::X" registered, "A::X" stays
                    // "A::X", but with only "A::X" the result is "X".
                    if (currentCount.Count > 1)
                    {
                        result = FindUniqueElementName(elements, --index, currentCount.ParentElements);
                    }
                    // The separator is added only when a qualifying prefix was found, so an
                    // element with no further path is returned alone.
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += "::";
                    }
                    result += currentElement;
                    return result;
                }
            }
            // An element that is not registered, an empty path, or running out of elements all
            // yield the empty string.
            return string.Empty;
        }

        /// <summary>
        /// Remove the element recursively from the path map
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="index"></param>
        /// <param name="currentMap"></param>
        private static void RemovePathElements(string[] elements, int index, Dictionary<string, PathElementCount> currentMap)
        {
            if (index >= 0 && elements.Length > 0)
            {
                string currentElement = elements[index];
                if (currentMap.ContainsKey(currentElement))
                {
                    PathElementCount currentPath = currentMap[currentElement];
                    // Parents are removed before this node's count drops, so the whole chain is
                    // visited even when this node ends up removed.
                    RemovePathElements(elements, index - 1, currentPath.ParentElements);
                    // A node is removed only when its count reaches zero, so paths sharing it keep
                    // their entry.
                    if (--currentPath.Count == 0)
                    {
                        currentMap.Remove(currentElement);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Helper class to dynamically fill the system variable maps
    /// </summary>
    internal class SystemVariablesManager : IStandaloneSVManager
    {
        private string mTestSystemVariableNamespace;
        public string TestSystemVariableNamespace
        {
            get
            {
                return mTestSystemVariableNamespace;
            }
            set
            {
                // The change event fires only for a different value, since this namespace affects
                // how every later lookup is resolved.
                if (value != mTestSystemVariableNamespace)
                {
                    mTestSystemVariableNamespace = value;
                    FireSVDefinitionsChanged();
                }
            }
        }

        // The system variables found in svdef and diag-svdef files
        private readonly Dictionary<string, ISystemVariable> mSystemVariables = new Dictionary<string, ISystemVariable>();

        // The struct definitions found in svdef and diag-svdef files
        private readonly Dictionary<string, IStruct> mStructDefinitions = new Dictionary<string, IStruct>();

        // The file name of all registered files
        private readonly Dictionary<string, INamespace> mNamespacesByFile = new Dictionary<string, INamespace>();

        private readonly Dictionary<string, INamespace> mNamespacesByPath = new Dictionary<string, INamespace>();
        
        // Maps to get fast the inverse path of system variables and namespaces
        private readonly InversePathMap mInversePathMap = new InversePathMap();
        private readonly InversePathMap mNSInversePathMap = new InversePathMap();

        // Client handles
        private int mNextClientHandle = 1;

        /// <summary>
        /// Gets a object from a specific dictionary
        /// </summary>
        /// <typeparam name="T">Type of the object within the dictionary</typeparam>
        /// <param name="path">The path part of the key</param>
        /// <param name="variableMap">The dictionary itself to search in</param>
        /// <param name="isTestSysVar">
        /// output parameter. If the svdef with the system variable was registered as test svdef, this parameter is set to true, otherwise to false. 
        /// If the method returns null, this parameter is always false.
        /// </param>
        /// <param name="checkTsvNS">on default, the variablename directly behind global namespace will be checked as testsvarname</param>
        /// <returns>If found, the obeject, otherwise null</returns>
        private T GetSVObjectFromDictInternal<T>(string path, IDictionary<string, T> variableMap, out bool isTestSysVar, bool checkTsvNS = true) where T : class
        {
            isTestSysVar = false;
            // Only one leading "::" is stripped, so "::A::X" is looked up as "A::X".
            if (path.StartsWith("::")) // Read compatibility: missing or empty namespace can be specified with prepending "::"
            {
                path = path.Substring(2);
            }

            // An exact match wins over the test namespace, so a variable is reported as test only
            // when found solely by the prefixed path.
            if (variableMap.ContainsKey(path))
            {
                return variableMap[path];
            }

            if (checkTsvNS && !string.IsNullOrEmpty(TestSystemVariableNamespace))
            {
                // The recursion passes false so the test namespace is prepended at most once and
                // cannot loop.
                T result = GetSVObjectFromDictInternal(TestSystemVariableNamespace + "::" + path, variableMap, out isTestSysVar, false);
                isTestSysVar = (result != null);
                return result;
            }
            return default(T);
        }

        #region Implementation of ISystemVariablesManager

        /// <summary>
        /// Gets the system variable which matched given path
        /// </summary>
        /// <param name="path"></param>
        public ISystemVariable GetSystemVariable(string path)
        {
            bool dummyIsTsv;
            return GetSystemVariable(path, out dummyIsTsv);
        }

        /// <summary>
        /// Gets the system variable which matched given path
        /// </summary>
        /// <param name="path"></param>
        /// <param name="isTestSysVar">if system variable is defined in a test svdef-file isTestSysVar is true, otherwise false</param>
        public ISystemVariable GetSystemVariable(string path, out bool isTestSysVar)
        {
            return GetSVObjectFromDictInternal(path, mSystemVariables, out isTestSysVar);
        }

        /// <summary>
        /// Gets the system variable which matched given namespace and name
        /// </summary>
        /// <param name="nameSpace">The namespace of the system variable</param>
        /// <param name="name">The name of the system variable</param>
        /// <returns>If existing, the variable with the supplied properties, otherwise null</returns>
        public ISystemVariable GetSystemVariable(string nameSpace, string name)
        {
            bool dummyIsTsv;
            return GetSystemVariable(nameSpace, name, out dummyIsTsv);
        }

        /// <summary>
        /// Gets the system variable which matched given namespace and name
        /// </summary>
        /// <param name="nameSpace">The namespace of the system variable</param>
        /// <param name="name">The name of the system variable</param>
        /// <param name="isTestSysVar">if system variable is defined in a test svdef-file isTestSysVar is true, otherwise false</param>
        /// <returns>If existing, the variable with the supplied properties, otherwise null</returns>
        public ISystemVariable GetSystemVariable(string nameSpace, string name, out bool isTestSysVar)
        {
            if (!string.IsNullOrEmpty(nameSpace))
            {
                return GetSystemVariable(nameSpace + "::" + name, out isTestSysVar);
            }
            return GetSystemVariable(name, out isTestSysVar);
        }

        /// <summary>
        /// Gets the struct definition which matches the given path
        /// </summary>
        /// <param name="path">The struct path (combined namespace name and struct name)</param>
        /// <returns>If existing, the struct with the supplied properties, otherwise null</returns>
        public IStruct GetStructDefinition(string path)
        {
            bool dummyIsTsv;
            return GetSVObjectFromDictInternal(path, mStructDefinitions, out dummyIsTsv);
        }

        /// <summary>
        /// Gets the struct definition which matches the given namespace and name
        /// </summary>
        /// <param name="nameSpace">The namespace where the struct is defined in</param>
        /// <param name="name">The name of the struct</param>
        /// <returns>If existing, the structure with the supplied properties, otherwise null</returns>
        public IStruct GetStructDefinition(string nameSpace, string name)
        {
            if (!string.IsNullOrEmpty(nameSpace))
            {
                return GetStructDefinition(nameSpace + "::" + name);
            }
            return GetStructDefinition(name);
        }

        /// <summary>
        /// Gets the namespace which matches the given path
        /// </summary>
        /// <param name="path">The path to the namespace</param>
        /// <returns>If existing, the namespace with the supplied namespace, otherwise null</returns>
        public INamespace GetNamespace(string path)
        {
            bool dummyIsTsv;
            return GetSVObjectFromDictInternal(path, mNamespacesByPath, out dummyIsTsv);
        }

        /// <summary>
        /// Gets a unique name with minimum configuration for the specified path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetUniqueName(string path)
        {
            return mInversePathMap.GetUniqueName(path);
        }

        /// <summary>
        /// Gets a unique name with minimum configuration for the specified path of a namespace
        /// </summary>
        /// <param name="path">For example Namespace1::Namespace2</param>
        /// <returns>Returns the (maybe trimmed) unqiue name if found otherwise empty string</returns>
        public string GetUniqueNSName(string path)
        {
            return mNSInversePathMap.GetUniqueName(path);
        }

        /// <summary>
        /// Gets a unique name with minimum configured (to distinguish the element) in order to reference it from an element which is contained in the certain namespace
        /// </summary>
        /// <param name="nameSpace">The namespace of the element</param>
        /// <param name="name">The name of the element</param>
        /// <returns></returns>
        public string GetUniqueName(string nameSpace, string name)
        {
            if (!string.IsNullOrEmpty(nameSpace))
            {
                return GetUniqueName(nameSpace + "::" + name);
            }
            return GetUniqueName(name);
        }

        /// <summary>
        /// Adds a new 'SVDef' file
        /// </summary>
        /// <param name="file">Absolute path name of 'SVDef' file to parse</param>
        public void AddSVDefinitionFile(string file)
        {
            /* Set client handle not client name (file name) to keep read process compatibility */ 
            INamespace root = SystemVariablesReader.ReadFile(file, mNextClientHandle++);
            // Registering the same file again first removes the entries of its earlier root.
            RemoveSVDefinitionFile(file);
            mNamespacesByFile[file] = root;
            // The root is added with an empty path, so its variables are keyed by their plain
            // names and its subnamespaces by their own names.
            AddNamespace(root, string.Empty);
        }

        /// <summary>
        /// Removes a 'SVDef' file
        /// </summary>
        /// <param name="file">Absolute path name of 'SVDef' file to remove</param>
        public void RemoveSVDefinitionFile(string file)
        {
            if (mNamespacesByFile.ContainsKey(file))
            {
                // Removal walks the stored root with the same empty path used when adding, so the
                // keys removed are the ones that were added.
                RemoveNamespace(mNamespacesByFile[file], string.Empty);
                mNamespacesByFile.Remove(file);
            }
        }

        /// <summary>
        /// Removes 'SVDef' all files currently added to the global context
        /// </summary>
        public void RemoveAllSVDefinitionFiles()
        {
            mSystemVariables.Clear();
            mStructDefinitions.Clear();
            mNamespacesByFile.Clear();
            mNamespacesByPath.Clear();
            mInversePathMap.Clear();
            mNSInversePathMap.Clear();
            // Handles restart only here; removing single files never returns a handle to reuse.
            mNextClientHandle = 1; // We may start with 1 for the first client handle...
        }

        /// <summary>
        /// Fire the change of definitions
        /// </summary>
        public void FireSVDefinitionsChanged()
        {
            // Prior subscribers are called before the regular ones, so they see the change first.
            if (SVDefinitionsChangedPrior != null)
            {
                SVDefinitionsChangedPrior(this, new EventArgs());
            }

            if (SVDefinitionsChanged != null)
            {
                SVDefinitionsChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Event that gets fired when the system variables are changed
        /// </summary>
        public event EventHandler SVDefinitionsChanged;

        /// <summary>
        /// Event that gets fired before the system variables are changed
        /// </summary>
        public event EventHandler<EventArgs> SVDefinitionsChangedPrior;

        /// <summary>
        /// Unused method inherited from ISystemVariablesManager
        /// </summary>
        public ISVClient GetClient(int handle)
        {
            throw new NotSupportedException();
        }

        public ISystemVariables GetSystemVariables()
        {
            return this;
        }
        #endregion // Implementation of ISystemVariablesManager

        #region Implementation of INameSpace

        private void AddNamespace(INamespace ns, string path)
        {
            // Stripping one leading "::" keeps namespace keys consistent with the stripped keys
            // used by lookups.
            if (path.StartsWith("::")) // Read compatibility: namepace paths might have an empty namespace at the front
                path = path.Substring(2);

            mNamespacesByPath[path] = ns;
            // Namespaces use their own path tree, separate from the variables, so namespace and
            // variable unique names do not disturb each other; structs are added to neither tree.
            mNSInversePathMap.AddPath(path);
            foreach (ISystemVariable sv in ns.Variables)
            {
                string fullName = string.IsNullOrEmpty(path) ? sv.Name : (path + "::" + sv.Name);
                mSystemVariables[fullName] = sv;
                mInversePathMap.AddPath(fullName);
            }
            foreach (IStruct st in ns.Structs)
            {
                string fullName = string.IsNullOrEmpty(path) ? st.Name : (path + "::" + st.Name);
                // Structs share the namespace path scheme but get no unique-name entry.
                mStructDefinitions[fullName] = st;
            }
            foreach (INamespace subNs in ns.Subnamespaces)
            {
                string fullName = string.IsNullOrEmpty(path) ? subNs.Name : (path + "::" + subNs.Name);
                AddNamespace(subNs, fullName);
            }
        }

        private void RemoveNamespace(INamespace ns, string path)
        {
            foreach (ISystemVariable sv in ns.Variables)
            {
                string fullName = string.IsNullOrEmpty(path) ? sv.Name : (path + "::" + sv.Name);
                mSystemVariables.Remove(fullName);
                mInversePathMap.RemovePath(fullName);
            }
            foreach (IStruct st in ns.Structs)
            {
                string fullName = string.IsNullOrEmpty(path) ? st.Name : (path + "::" + st.Name);
                mStructDefinitions.Remove(fullName);
            }
            foreach (INamespace subNs in ns.Subnamespaces)
            {
                string fullName = string.IsNullOrEmpty(path) ? subNs.Name : (path + "::" + subNs.Name);
                RemoveNamespace(subNs, fullName);
            }
            // The namespace itself is removed only after its contents and subnamespaces, mirroring
            // AddNamespace in reverse.
            mNSInversePathMap.RemovePath(path);
            mNamespacesByPath.Remove(path);
        }

        #region Implementation of ISVNamespace

        /// <summary>
        /// Gets the root namespace
        /// </summary>
        public INamespace RootNamespace
        { 
            // The manager acts as its own root namespace, with each registered file's root as a
            // direct subnamespace.
            get { return this; } 
        }

        #region Implementation of INamespace

        /// <summary>
        /// returns an empty comment string
        /// </summary>
        public string Comment
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// returns an empty name string
        /// </summary>
        public string Name
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// returns an empty path string
        /// </summary>
        public string Path
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// returns an empty interface path
        /// </summary>
        public string InterfacePath
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// returns an empty string
        /// </summary>
        public string IgnoredInterfaceVariables
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// always false
        /// </summary>
        public bool IsTransient
        {
            get { return false; }
        }

        /// <summary>
        /// returns empty structs array
        /// </summary>
        public IStruct[] Structs
        {
            get { return new IStruct[0]; }
        }

        /// <summary>
        /// All direkt subnamespaces
        /// </summary>
        public INamespace[] Subnamespaces
        {
            // The array is a new copy each call, so later changes to the registered files are not
            // reflected in an array already returned.
            get { var result = new INamespace[mNamespacesByFile.Count]; mNamespacesByFile.Values.CopyTo(result, 0); return result; }
        }

        /// <summary>
        /// retuns an empty system variables array
        /// </summary>
        public ISystemVariable[] Variables
        {
            get { return new ISystemVariable[0]; }
        }

        /// <summary>
        /// Gets an empty system variable interface array
        /// </summary>
        public ISVInterface[] Interfaces
        {
            get { return new ISVInterface[0]; }
        }

        /// <summary>
        /// owner id is always zero
        /// </summary>
        public int Owner
        {
            get { return 0; }
        }

        #endregion // Implementation of INamespace
        #endregion // Implementation of ISVNamespace
        #endregion // Implementation of INameSpace
    }
    #endregion // The system variables manager

    #region The diagnostics description manager
    /// <summary>
    /// Helper class to dynamically fill the diagnostic description database list
    /// </summary>
    internal class DiagnosticDescriptionManager : IStandaloneDiagnosticManager
    {
        private readonly Dictionary<string, SymbolAccess> mDatabases = new Dictionary<string, SymbolAccess>();
        private string mNewQualifier;

        public string NewQualifier
        {
            get
            {
                return mNewQualifier;
            }
        }

        /// <summary>
        /// Calls Open on the underlying SymbolAccess instance
        /// </summary>
        /// <param name="ecuQualifier">The new ecu qualifier that will be used to reference this ecu</param>
        /// <param name="path">Absolute path to a database to be loaded.</param>
        /// <param name="ecuIdentifier">Specifies the identifier which should be used to address an ECU in ODX/MCD-2D description. This parameter is allowed to be null, if it's not needed.</param>
        /// <param name="variantQualifier">Specifies an optional qualification that specifies which variant of the diagnostic context is addressed by this instance. This qualifier is allowed to be null.</param>
        /// <param name="languageCode">Specifies in which language the diagnostic description should be opened. This parameter is allowed to be null, and the default language from the database will be used.</param>
        /// <returns>1, iff the database was successfully loaded.</returns>
        public int OpenDatabase(string ecuQualifier, string path, string ecuIdentifier, string variantQualifier, string languageCode)
        {
            return OpenDatabase(ecuQualifier, new string[] {path}, ecuIdentifier, variantQualifier, languageCode);
        }

        /// <summary>
        /// Calls Open on the underlying SymbolAccess instance
        /// </summary>
        /// <param name="ecuQualifier">The new ecu qualifier that will be used to reference this ecu</param>
        /// <param name="paths">Absolute paths to the databases to be loaded.</param>
        /// <param name="ecuIdentifier">Specifies the identifier which should be used to address an ECU in ODX/MCD-2D description. This parameter is allowed to be null, if it's not needed.</param>
        /// <param name="variantQualifier">Specifies an optional qualification that specifies which variant of the diagnostic context is addressed by this instance. This qualifier is allowed to be null.</param>
        /// <param name="languageCode">Specifies in which language the diagnostic description should be opened. This parameter is allowed to be null, and the default language from the database will be used.</param>
        /// <returns>1, iff the database was successfully loaded.</returns>
        public int OpenDatabase(string ecuQualifier, string[] paths, string ecuIdentifier, string variantQualifier, string languageCode)
        {
            // Only an initialized database is stored; a failed open is disposed, leaves any existing
            // entry for the qualifier in place and returns 0.
            var newEntry = new SymbolAccess(paths, ecuIdentifier, variantQualifier, languageCode);
            if (newEntry.IsInitialized())
            {
                // Opening with an existing qualifier disposes and replaces the stored entry.
                if (mDatabases.ContainsKey(ecuQualifier))
                    mDatabases[ecuQualifier].Dispose();
                mDatabases[ecuQualifier] = newEntry;
                return 1;
            }
            else
            {
                newEntry.Dispose();
                return 0;
            }
        }

        /// <summary>
        /// Remove a single database
        /// </summary>
        /// <param name="ecuQualifier">EcuQualifier of the database/ES that shall be removed.</param>
        /// <returns>1, iff the database was successfully closed.</returns>
        public int CloseDatabase(string ecuQualifier)
        {
            if (mDatabases.ContainsKey(ecuQualifier))
            {
                // The entry is disposed before removal so its resources are released while still
                // reachable.
                mDatabases[ecuQualifier].Dispose();
                mDatabases.Remove(ecuQualifier);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Removes all databases currently loaded.
        /// </summary>
        public int CloseDatabases()
        {
            foreach (var entry in mDatabases.Values)
                entry.Dispose();
            mDatabases.Clear();
            return 1;
        }

        /// <summary>
        /// Fires the diag descriptions changed event
        /// </summary>
        public void FireDiagnosticDescriptionsChanged()
        {
            if (DiagnosticDescriptionsChanged != null)
            {
                DiagnosticDescriptionsChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Event that gets fired when the diagnostics description is changed
        /// </summary>
        public event EventHandler DiagnosticDescriptionsChanged;

        /// <summary>
        /// Changes a qualifier of an loaded ecu
        /// </summary>
        /// <param name="oldQualifier"></param>
        /// <param name="newQualifier"></param>
        public void ChangeQualifier(string oldQualifier, string newQualifier)
        {
            if (!mDatabases.ContainsKey(oldQualifier))
            {
                return;
            }
            // Renaming to a qualifier that is already in use disposes and overwrites that entry.
            SymbolAccess acc = mDatabases[oldQualifier];
            mDatabases.Remove(oldQualifier);
            if (mDatabases.ContainsKey(newQualifier))
                mDatabases[newQualifier].Dispose();
            mDatabases[newQualifier] = acc;

            // NewQualifier holds the new name only while the change event runs, so handlers can
            // read it, and is null at all other times.
            mNewQualifier = newQualifier;
            FireDiagnosticDescriptionsChanged();
            mNewQualifier = null;
        }

        /// <summary>
        /// Returns the ECU ObjectBase
        /// </summary>
        /// <param name="ecuQualifier"></param>
        public SymbolAccess GetEcu(string ecuQualifier)
        {
            return mDatabases.ContainsKey(ecuQualifier) ? mDatabases[ecuQualifier] : null;
        }
    }
    #endregion // The diagnostics description manager

    #region The parameter server manager
    /// <summary>
    /// Helper class to dynamically fill the parameter server in scope manager
    /// </summary>
    public class ParameterServerScopeManager : IStandaloneParameterManager
    {
        private readonly InversePathMap mInversePathMap = new InversePathMap();

        private IParameterScope mScope;

        /// <summary>
        /// Informs all clients that the parameter server scope was changed
        /// </summary>
        /// <param name="scope">The new parameter server scope</param>
        public void FireParameterScopeChanged(IParameterScope scope)
        {
            // The new scope is stored before the tree is rebuilt and before handlers run, so
            // handlers see the new scope and its unique names.
            mScope = scope;

            // Create first level inverse maps
            mInversePathMap.Clear(); // Remove old elements

            if (mScope != null)
            {
                // All parameter kinds and waveforms share one tree, so a unique name is shortened
                // only as far as it stays distinct across all of them.
                foreach (IParameter param in mScope.Parameters)
                {
                    mInversePathMap.AddPath(param.FullyQualifiedName);
                }

                foreach (IParameter param in mScope.ParametersInStructs)
                {
                    mInversePathMap.AddPath(param.FullyQualifiedName);
                }

                foreach (IParameterList paramList in mScope.ParameterLists)
                {
                    mInversePathMap.AddPath(paramList.FullyQualifiedName);
                }

                foreach (IParameterStruct paramStruct in mScope.ParameterStructs)
                {
                    mInversePathMap.AddPath(paramStruct.FullyQualifiedName);
                }

                foreach (IParameterStructList paramStructList in mScope.ParameterStructLists)
                {
                    mInversePathMap.AddPath(paramStructList.FullyQualifiedName);
                }

                foreach (IWaveform wf in mScope.Waveforms)
                {
                    mInversePathMap.AddPath(wf.FullyQualifiedName);
                }
            }

            if (ParameterScopeChanged != null)
            {
                ParameterScopeChanged(this, EventArgs.Empty);
            }

        }

        /// <summary>
        /// Event that gets fired once the parameter scope has changed
        /// </summary>
        public event EventHandler<EventArgs> ParameterScopeChanged;

        /// <summary>
        /// Gets a unique name with minimum config for a parameter
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public string GetUniqueName(IConfiguredParameterObject param)
        {
            return mInversePathMap.GetUniqueName(param.FullQualifiedName);
        }

        #region IParameterManager implementation
        public IParameterScope ParameterScope 
        { 
            get { return mScope; } 
        }

        #endregion IParameterManager implementation
    }
    #endregion // The parameter server manager

    internal static class DatabaseHelpers
    {
        /// <summary>
        /// Gets the database manager from a database context
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static DBLibManager DBLibManager(IDataBaseContext context)
        {
            DBLibAccess dbLibAccess = context.DBLibAccess;

            return dbLibAccess == null ? null : dbLibAccess.DBLibManager;
        }
    }
}
