using System;
using System.Collections;
using System.IO;
using System.Threading;

using System.Reflection;
using Microsoft.Win32;

/// Note: This class provides language-specific support to access dynamic link libraries without the need to link statically with them directly.
/// The methods provided here can be used to enumerate and access any dynamic link library that is associated with the operating system,
/// whether it is installed in GAC (C:\Windows\Assembly) or installed in any other directory on the system.It should be noted that the system registry does not
/// have to point to any particular library being tested, since most API calls require the assemblies to have full paths supplied.

/// This class supports invocation of any members in an assembly, and potentially requires no known dependencies be determined in advance.
/// All references for assemblies, class names, member names, and instances are stored for later retrieval without the need to repopulate them.
/// Instances can be populated with a combination of constructor calls and members, such as fields, properties and methods, and does not
/// require that a constructor be the first to initialize an instance to interact with.Any number of parameters can be passed to or from
/// any constructor method call with this class.

/// Constructors that require parameters can be invoked by repeated calls to the Invoke method with the appropriate name and argument list.
/// The Cleanup method may be called explicitly to remove instances of class objects during the application execution lifecycle.


/// Usage: 
/// Example ways to use (1st few calls may be constructors) (Note: args must be an array of supplied args for the .NET method and/or field)
///     0: initialize with string1 of assembly (used for all invokes), string2 of class (used for all) and null
///     1: Invoke(assembly, class, name1, args, null)
///     2: Invoke(assembly, class, name2, args)
///     3: Invoke(assembly, class, name3, args)
///     n: Invoke(assembly, class, getname, null)

// ..... done, with all constructor calls and method, field and property invocations in any order

namespace IXVEVO.SupportFramework.Common.Utilities
{
#pragma warning disable

    /// <summary>
    /// Every cache below is static, so types, instances and resolved members are shared by all
    /// callers and threads of the process for its whole lifetime. Cleanup is the only way anything
    /// is removed, and it removes only from the instance cache.
    /// </summary>
    public class DynamicInvoke
    {
        /// <summary>
        /// Zero means the registry setting has not been read yet. Invoke reads it once and stores 1
        /// or -1, so a change to the setting takes effect only in a new process. Trace lines also
        /// need DebugLog.IsDebug, because LogDebugMessage drops everything while that is false.
        /// </summary>
        private static int debugLogFlag = 0; //0: default, 1: true, other value: false
        /// <summary>
        /// Keyed by assemblyName exactly as passed, so "Foo" and "Foo.dll" are loaded and cached
        /// separately. Only assemblies that passed the signature check are stored here.
        /// </summary>
        static Hashtable AssemblyReferences = new Hashtable();
        /// <summary>
        /// Keyed by assemblyName + "_" + className, holding the resolved Type.
        /// </summary>
        static Hashtable ClassReferences = new Hashtable();
        /// <summary>
        /// Uses the same key as ClassReferences, so one instance per class is shared by every
        /// member call that needs an instance, across threads.
        /// </summary>
        static Hashtable ClassInstanceReferences = new Hashtable();
        /// <summary>
        /// Keyed by assembly, class, member name and argument types, so each overload signature
        /// that is used is resolved only once.
        /// </summary>
        static Hashtable MemberReferences = new Hashtable();

        /// <summary>
        /// Selects the Windows\Microsoft.NET\assembly root and its
        /// "v4.0_&lt;version&gt;__&lt;token&gt;" folder names instead of the Windows\assembly
        /// layout. It is static, so it changes GAC lookups for every caller.
        /// </summary>
        public static bool GACFromMicrosoftNET = false;

        // Provides stable result to support retries before this Invoke API call - to comply with original HPSA value translation (like event log provider name)
        // default is null for usage out of cliplib
        public static Hashtable LastParameterSet = new Hashtable();

        //Use the Version Comparator performance improved
        private static string GetGacFile(string assemblyName, string gacFolder = "GAC_MSIL", bool notUseLatestVersion = false)
        {
            // Returns the full path of name.dll or name.exe inside a version folder under the
            // given GAC folder. When nothing fits or anything throws, it returns an empty string.
            // Callers test for string.Empty, never for null.
            string assemblyNameDll = string.Empty;
            try
            {
                // Lower-casing lets the .dll/.exe suffix test below also match a name such as
                // "Foo.DLL". The file names built later use the lower-case name, which Windows
                // paths accept.
                assemblyName = assemblyName.ToLower(); // Handle lower-case name issue
                string GacPath = string.Empty; // This is DynamicInvoke's local variant

                // The root comes from the system drive, so on a system installed on D: the search
                // runs under D:\Windows.
                GacPath = GACFromMicrosoftNET ? Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), Path.Combine("Windows\\Microsoft.NET\\assembly\\", gacFolder + "\\")) :
                                                  Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), Path.Combine("Windows\\assembly\\", gacFolder + "\\"));
                string gacPathFinalAssembly = Path.Combine(GacPath, assemblyName);

                string[] dir = null;

                if (Directory.Exists(gacPathFinalAssembly))
                {
                    dir = System.IO.Directory.GetDirectories(gacPathFinalAssembly);
                }
                // If it's null and the assemblyName ends with .dll or .exe, try to get the dir by removing the .dll or .exe part of string ...  
                if (dir == null && (assemblyName.EndsWith(".dll") || assemblyName.EndsWith(".exe")))
                {
                    // it's something like smtpsendmail.dll or smtpsendmail.exe
                    assemblyName = assemblyName.Substring(0, assemblyName.LastIndexOf("."));
                    gacPathFinalAssembly = Path.Combine(GacPath, assemblyName);
                    // This second lookup has no Directory.Exists guard. A missing folder throws,
                    // and the catch returns the still empty result.
                    dir = Directory.GetDirectories(gacPathFinalAssembly);
                }
                if (dir != null)
                {
                    System.Version latestVersion = new System.Version("0.0.0.0");
                    for (int i = 0; i < dir.Length; i++)
                    {
                        // Version folders with no files are skipped, so they never take part in
                        // the version comparison.
                        if (System.IO.Directory.GetFiles(dir[i]).Length != 0)
                        {
                            string filename = dir[i].Substring(dir[i].LastIndexOf(@"\") + 1);
                            // Add a new parameter for the most of caller
                            if (notUseLatestVersion)
                            {
                                // With notUseLatestVersion the first non-empty folder in
                                // GetDirectories order decides. If it holds neither file, the
                                // result is empty and later folders are not tried.
                                assemblyNameDll = Path.Combine(gacPathFinalAssembly, Path.Combine(filename, assemblyName + ".dll"));
                                if (!File.Exists(assemblyNameDll))
                                {
                                    assemblyNameDll = Path.Combine(gacPathFinalAssembly, Path.Combine(filename, assemblyName + ".exe"));
                                }
                                if (!File.Exists(assemblyNameDll))
                                {
                                    assemblyNameDll = string.Empty;
                                }
                                return assemblyNameDll;
                            }
                            System.Version version = GACFromMicrosoftNET ? new System.Version(filename.Substring(filename.IndexOf('_') + 1, filename.IndexOf("__") - filename.IndexOf('_') - 1))
                                                                         : new System.Version(filename.Substring(0, filename.IndexOf("_")));
                            // The test is strictly greater, so among equal versions the first one
                            // found is kept. The newest folder decides alone: if it has neither
                            // file, the result becomes empty even when an older folder had one.
                            if (version > latestVersion)
                            {
                                latestVersion = version;
                                assemblyNameDll = Path.Combine(gacPathFinalAssembly, Path.Combine(filename, assemblyName + ".dll"));
                                if (!File.Exists(assemblyNameDll))
                                {
                                    assemblyNameDll = Path.Combine(gacPathFinalAssembly, Path.Combine(filename, assemblyName + ".exe"));
                                }
                                if (!File.Exists(assemblyNameDll))
                                {
                                    assemblyNameDll = string.Empty;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (debugLogFlag == 1) { DebugLog.LogDebugMessage("GetGacFile exception: " + e.Message); }
            }
            return assemblyNameDll;
        }

        /// <summary>
        /// Returns the constructed instance, the field or property value after an optional set, or
        /// the method result. Null can mean any of these: the member returned null, the type or
        /// member was not found, a signature check failed, or an exception was thrown, including
        /// one from the invoked member. Callers cannot tell these cases apart.
        /// </summary>
        public static Object Invoke(string assemblyName, string className, string memberName = null, Object args = null, Object classObject = null, bool reuseInstance = true, bool notUseLatestVersion = false)
        {
            try
            {
                // Determine if debug Solution is active during Debug build
                if (debugLogFlag == 0)
                {
                    // A 64-bit system is detected by the presence of syswow64\regsvr32.exe, and
                    // the Wow6432Node path is then read. A missing key yields null, which
                    // Convert.ToBoolean turns into false.
                    DynamicInvoke.debugLogFlag = Convert.ToBoolean(Registry.GetValue(
                      "HKEY_LOCAL_MACHINE\\Software\\" + (System.IO.File.Exists(
                      Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "windows\\syswow64\\regsvr32.exe"))
                      ? "Wow6432Node\\" : "") + "MellaDor\\HPSATest\\DynamicInvoke", "debug", "false")) ? 1 : -1;
                }
                string sLoggingPrefix = "DynamicInvoke.Invoke: ";
                if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + " entered", DebugLog.IndentType.Indent); }
                bool bIsField = false, bIsProperty = false, bIsMethod = false, bIsConstructor = false, bIsConstructorNeedsInstance = false;
                Assembly assemblyObject = null;
                Type classType = null;
                FieldInfo classField = null;
                PropertyInfo classProperty = null;
                MethodInfo classMethod = null;
                string classMemberKey = assemblyName + "_" + className;
                Type[] memberArgTypesArray = new Type[0];
                object[] memberArgsArray;
                string sAllIncomingParams;

                // Release any associated last parameter set hold by the current thread
                lock (LastParameterSet)
                {
                    // Removing here and adding below keeps exactly one entry per managed thread
                    // id, so the Add never hits a duplicate key. The entry outlives the call and
                    // holds this thread's last argument array until its next Invoke.
                    if (LastParameterSet.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                    {
                        LastParameterSet.Remove(Thread.CurrentThread.ManagedThreadId);
                    }
                }

                // Handle cases where multiple argument values are passed in as different types
                memberArgsArray = null;
                // Null args means no arguments. Any other non-array value becomes a single
                // argument but leaves memberArgTypesArray empty, so member lookups search for a
                // parameterless signature.
                if (args == null)
                {
                    // No args must be empty array
                    memberArgsArray = new object[0];
                }
                else if (args.GetType().BaseType.Name == "Array")
                {
                    // Get the array argument and its arg type
                    memberArgsArray = (Object[])args;

                    // Get the matching member argument types
                    // Note 12/28/12: used for args only for method, field setting, properties, not for constructors, better use a uniform arglist or matching classname
                    memberArgTypesArray = new Type[memberArgsArray.Length];
                    // Any array is spread into separate arguments. A string[] passes the object[]
                    // cast through array covariance and is spread too, so a single array argument
                    // must be wrapped in an object[]. An array of value types cannot be cast and
                    // ends in the catch. A null element is typed as Object&, which matches no
                    // ordinary parameter in the type-based lookups below.
                    for (int i = 0; i < memberArgTypesArray.Length; i++)
                    {
                        if (memberArgsArray[i] == null)
                        {
                            memberArgTypesArray[i] = typeof(Object).MakeByRefType();
                        }
                        else
                        {
                            memberArgTypesArray[i] = memberArgsArray[i].GetType();
                        }
                    }
                }
                else
                {
                    // Not an array, treat as only one member argument value - must first test whether member is a constructor
                    memberArgsArray = new Object[] { args };
                }

                // Cached as a thread-based state storage to act as a session barrier. No need to adapt with ThreadStatic
                lock (LastParameterSet)
                {
                    // MethodInfo.Invoke writes ref and out results back into this same array, so
                    // they can be read from here after the call, provided args was not null.
                    LastParameterSet.Add(Thread.CurrentThread.ManagedThreadId, memberArgsArray);
                }

                // Convert assemblyname, classname, and membername array params to a string (in case of multiple args)
                //   for ease of constructing the reference and debugging
                sAllIncomingParams = assemblyName + "_" + className + "_" + memberName + "_" + memberArgTypesArray.Length + "_" + string.Join<Type>(",", memberArgTypesArray);

                // Try to get the class object from the reference
                lock (ClassReferences)
                {
                    if (ClassReferences.ContainsKey(classMemberKey))
                    {
                        classType = (Type)ClassReferences[classMemberKey];
                    }
                }

                // If type equals null, the class hasn't been previously referenced, so load from the given assembly name
                if (classType == null)
                {
                    // First, see if the library being requested has been initialized yet
                    lock (AssemblyReferences)
                    {
                        // Hash entry not present, attempt to access the library and create a new reference for it
                        if (AssemblyReferences.ContainsKey(assemblyName))
                        {
                            // Retrieve the desired assembly identifier from the store - should be the full path
                            assemblyObject = (Assembly)AssemblyReferences[assemblyName];
                        }
                        else
                        {
                            // The load order is: assemblyName as a file path, then with ".dll",
                            // then with ".exe", then the GAC folders. The whole load runs under
                            // the AssemblyReferences lock, so concurrent first calls wait for one
                            // another.
                            if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + " attempting to load " + assemblyName + " from local path"); }
                            if (System.IO.File.Exists(assemblyName))
                            {
                                // Every candidate must pass the signature check before LoadFrom. A
                                // failed check returns null at once without trying the next
                                // candidate and caches nothing, so the next call checks again.
                                if (IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(assemblyName))
                                {
                                    assemblyObject = Assembly.LoadFrom(assemblyName);
                                }
                                else
                                {
                                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage(string.Format("load assembly {0} failed due to signature verification failure", assemblyName));
                                    return null;
                                }
                            }
                            else
                            {
                                if (File.Exists(assemblyName + ".dll"))
                                {
                                    if (IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(assemblyName + ".dll"))
                                    {
                                        assemblyObject = Assembly.LoadFrom(assemblyName + ".dll");
                                    }
                                    else
                                    {
                                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage(string.Format("load assembly {0}.dll failed due to signature verification failure", assemblyName + ".dll"));
                                        return null;
                                    }
                                }
                                // Exe is also supported
                                else if (File.Exists(assemblyName + ".exe"))
                                {
                                    if (IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(assemblyName + ".exe"))
                                    {
                                        assemblyObject = Assembly.LoadFrom(assemblyName + ".exe");
                                    }
                                    else
                                    {
                                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage(string.Format("load assembly {0}.exe failed due to signature verification failure", assemblyName + ".exe"));
                                        return null;
                                    }
                                }
                                else
                                {
                                    if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + assemblyName + " not found at local path, attempting to load from GAC_MSIL"); }
                                    // Folders are tried in this order and the first one that loads
                                    // wins, so a GAC_MSIL copy hides any GAC_64 or GAC_32 copy.
                                    foreach (string gacFolder in new string[] { "GAC_MSIL", "GAC_64", "GAC_32" })
                                    {
                                        string gacFile = GetGacFile(assemblyName, gacFolder, notUseLatestVersion);
                                        if (gacFile != string.Empty)
                                        {
                                            // An exception from the check or from LoadFrom is
                                            // swallowed and the next folder is tried. A check that
                                            // returns false still ends the call with null.
                                            try
                                            {
                                                if (IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(gacFile))
                                                {
                                                    assemblyObject = Assembly.LoadFrom(gacFile);
                                                }
                                                else
                                                {
                                                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage(string.Format("load GAC assembly {0} failed due to signature verification failure", gacFile));
                                                    return null;
                                                }
                                            }
                                            catch
                                            {
                                            }
                                            if (assemblyObject != null)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // If the assembly couldn't be loaded, there's no need to proceed
                            if (assemblyObject == null)
                            {
                                // Nothing is cached on failure, so the next call repeats the whole
                                // search.
                                if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + assemblyName + " is not loaded. Returning null", DebugLog.IndentType.Outdent); }
                                return null;
                            }
                            // Store the assembly in the hash for future use
                            if (!AssemblyReferences.ContainsKey(assemblyName)) AssemblyReferences.Add(assemblyName, assemblyObject);
                        }

                        // At this point the assembly should be loaded - next, get requested class within it
                        if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + "Getting class type " + className); }
                        // className must be the full name including its namespace, with '+' for
                        // nested types. Passing false makes a missing type return null instead of
                        // throwing.
                        classType = assemblyObject.GetType(className, false);
                    }
                }

                // If no class can be loaded from the given assembly, there is nothing to proceed with
                if (classType == null)
                {
                    if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + className + " is not present in " + assemblyName + ". Returning null", DebugLog.IndentType.Outdent); }
                    return null;
                }

                // Store the class in the hash for future use
                lock (ClassReferences)
                {
                    // The ContainsKey guard covers another thread having stored the same key
                    // between the lookup above and this point.
                    if (!ClassReferences.ContainsKey(classMemberKey)) ClassReferences.Add(classMemberKey, classType);
                }

                // Class was found, now see if this is for field, property, method, or constructor access
                //   to be able to handle the member type appropriately
                lock (MemberReferences)
                {
                    // Example key: assembly "Foo", class "Ns.Bar", member "Run" and args new
                    // object[] { 1, "a" } give "Foo_Ns.Bar_Run_2_System.Int32,System.String". Null
                    // args and a single non-array argument both give "Foo_Ns.Bar_Run_0_", so they
                    // share one entry.
                    if (MemberReferences.ContainsKey(sAllIncomingParams))
                    {
                        // Get the member type
                        if (MemberReferences[sAllIncomingParams].GetType().Name.Contains("FieldInfo"))
                        {
                            // The cached objects are runtime subclasses such as RuntimeMethodInfo,
                            // so the type name is matched with Contains rather than equality.
                            classField = (FieldInfo)MemberReferences[sAllIncomingParams];
                            bIsField = true;
                        }
                        else if (MemberReferences[sAllIncomingParams].GetType().Name.Contains("PropertyInfo"))
                        {
                            classProperty = (PropertyInfo)MemberReferences[sAllIncomingParams];
                            bIsProperty = true;
                        }
                        else if (MemberReferences[sAllIncomingParams].GetType().Name.Contains("MethodInfo"))
                        {
                            classMethod = (MethodInfo)MemberReferences[sAllIncomingParams];
                            bIsMethod = true;
                        }
                    }
                    // Otherwise, null membername means there's no member to invoke, so it must be attempting to use a constructor
                    else if (String.IsNullOrEmpty(memberName) || (!String.IsNullOrEmpty(memberName) && memberName == className))
                    {
                        // No member name means constructor, but this isn't enough to say definitively that the constructor
                        if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + "Constructor is being called for class " + className); }
                        // Constructor calls are never stored in MemberReferences. A memberName
                        // equal to the exact className string also counts as a constructor call.
                        bIsConstructor = true;
                        bIsConstructorNeedsInstance = true;
                    }
                    // To get here, memberName has been passed, and MemberReferences hashtable doesn't have it yet, so this must be the 1st time getting it
                    // this is important, because the first try would have failed, hence the possibility of having multiple methods with same name replaced
                    // by moving the member into the hash since its no longer "new"
                    else
                    {
                        if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + "Getting member " + memberName + " from " + className); }
                        // GetMember without binding flags sees public members only, static or
                        // instance. Only the first match's kind is used. If that match is not a
                        // field, property or method, for example a nested type or an event,
                        // nothing is resolved and the call returns null below.
                        MemberInfo[] members = classType.GetMember(memberName);
                        if (members.Length > 0)
                        {
                            switch (members[0].MemberType)
                            {
                                case MemberTypes.Field:
                                    classField = classType.GetField(memberName);
                                    bIsField = true;
                                    MemberReferences.Add(sAllIncomingParams, classField);
                                    break;
                                case MemberTypes.Property:
                                    // Use this to bypass exception when property is not unique to set value
                                    classProperty = classType.GetProperty(memberName, memberArgTypesArray);
                                    // The argument types are treated as index parameter types. For
                                    // an ordinary property given a value to set they match
                                    // nothing, so the plain lookup by name is used. That lookup
                                    // throws AmbiguousMatchException when the name is overloaded,
                                    // which ends in the catch.
                                    if (classProperty == null)
                                    {
                                        classProperty = classType.GetProperty(memberName);
                                    }
                                    bIsProperty = true;
                                    MemberReferences.Add(sAllIncomingParams, classProperty);
                                    break;
                                case MemberTypes.Method:
                                    // If multiple methods with same name exist and are called with wrong arg type it may return null without the following type-safe check:
                                    // Use this to bypass exception when method is not unique
                                    classMethod = classType.GetMethod(memberName, memberArgTypesArray);
                                    // GetMethod with types needs an exact signature match. The
                                    // fallback by name throws AmbiguousMatchException when
                                    // overloads exist. Otherwise it returns the single method even
                                    // if its parameters differ from the argument types, leaving
                                    // the conversion to the invoke call.
                                    if (classMethod == null)
                                    {
                                        classMethod = classType.GetMethod(memberName);
                                    }
                                    bIsMethod = true;
                                    MemberReferences.Add(sAllIncomingParams, classMethod);
                                    break;
                            }
                        }
                    }
                }

                // At this point the code has tried to determine if the passed information is a field, property, method, or if it's a new instance
                // if not, then it's an indication of the wrong name being passed, which means the member can't be resolved
                if (classField == null && classProperty == null && classMethod == null && !bIsConstructor)
                {
                    // Also reached when the first match for the name is neither a field, a
                    // property nor a method.
                    if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + memberName + " is not present in " + className + ". Returning null", DebugLog.IndentType.Outdent); }
                    return null;
                }
                // Otherwise, if it's not a constructor, determine specifically if it's only a constructor call
                if (!bIsConstructor)
                {
                    // Determine if it's field access
                    if (bIsField)
                    {
                        // Static members need no instance, so for them no object is looked up or
                        // created.
                        bIsConstructorNeedsInstance = !classField.IsStatic;
                    }
                    // Determine if it's property access
                    else if (bIsProperty)
                    {
                        MethodInfo mi = classProperty.GetGetMethod();  // Get the getter of the property (if it has one)
                        if (mi == null)
                        {
                            // A write-only property is treated as an instance member.
                            bIsConstructorNeedsInstance = true;// Property with no get method
                        }
                        else
                        {
                            bIsConstructorNeedsInstance = !mi.IsStatic;
                        }
                    }
                    // Determine if it's method access
                    else if (bIsMethod)
                    {
                        bIsConstructorNeedsInstance = !classMethod.IsStatic;
                    }
                }

                // If the target is not static, we need to determine if it's an existing instance, or one that must be created
                if (bIsConstructorNeedsInstance)
                {
                    // First, try to get the class instance from the reference, if requested
                    if (reuseInstance && classObject == null)
                    {
                        // An instance passed in by the caller is always used as given and is never
                        // stored in the cache.
                        lock (ClassInstanceReferences)
                        {
                            if (ClassInstanceReferences.ContainsKey(classMemberKey))
                            {
                                classObject = ClassInstanceReferences[classMemberKey];
                            }
                        }
                    }

                    // Otherwise, create a new instance
                    if (classObject == null)
                    {
                        // For member access the parameterless constructor runs; only a constructor
                        // call passes its arguments. With reuseInstance true and an instance
                        // already cached, nothing is created, so a constructor call returns the
                        // cached object and ignores its args. Pass reuseInstance false to run the
                        // constructor again.
                        if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + " instantiating " + className); }
                        // Note: may be calling for a parameterless class constructor, so classObject will remain null here
                        classObject = Activator.CreateInstance(classType, bIsConstructor ? memberArgsArray : null);

                        // Handle enums by actually getting the enum's value
                        if (args != null && (classType.BaseType.ToString() == "System.Enum"))
                        {
                            // The default enum value created above is replaced by parsing args.
                            // args must then be a string naming an enum member, and the parse is
                            // case-sensitive.
                            classObject = Enum.Parse(classType, (string)(args));
                        }
                        // If a new instance was created, hash it in case the same member on the same class will be invoked again in the future
                        if (classObject != null)
                        {
                            lock (ClassInstanceReferences)
                            {
                                // Handle case of invoke after instance reference when reuseInstance == false
                                if (ClassInstanceReferences.ContainsKey(classMemberKey) && reuseInstance == false)
                                {
                                    // With reuseInstance false the new object replaces the cached
                                    // one, so later reusing calls see the most recent instance.
                                    // With reuseInstance true, an instance that another thread
                                    // stored in the meantime is kept.
                                    ClassInstanceReferences.Remove(classMemberKey);
                                }
                                if (!ClassInstanceReferences.ContainsKey(classMemberKey)) ClassInstanceReferences.Add(classMemberKey, classObject);
                            }
                        }
                    }
                }

                // Done preparing the necessary objects to either provide a constructor result or to access the class member being requested

                // First, try returning the constructor result
                if (bIsConstructor)
                {
                    if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + " returning instantiated " + className, DebugLog.IndentType.Outdent); }
                    // Unless the caller passed classObject, the returned object is the one held in
                    // ClassInstanceReferences, which later member calls on this class reuse.
                    return classObject;
                }
                // Finally, if there were better options than constructor, attempt to invoke the field, property, or method member accordingly
                if (bIsField)
                {
                    if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + " setting value for field " + memberName + " and returning its value", DebugLog.IndentType.Outdent); }
                    // Set the value with the arg if one is supplied
                    if (args != null)
                    {
                        // Try to get new classObject reference before setting a value for it
                        classField.SetValue(classObject, args, BindingFlags.SetField, null, null);
                    }
                    // args is stored as given, so when args is an array the field receives the
                    // whole array, not its first element. The returned value is read after the
                    // set.
                    return classField.GetValue(classObject);
                }
                else if (bIsProperty)
                {
                    if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + " setting value for property " + memberName + " and returning its value", DebugLog.IndentType.Outdent); }
                    // Set the value with the arg if one is supplied
                    if (args != null)
                    {
                        // Try to get new classObject reference before setting a value for it
                        classProperty.SetValue(classObject, args, BindingFlags.SetProperty, null, null, null);
                    }
                    // As for fields, the whole args value is assigned. The value is then read back
                    // through the getter, which throws for a write-only property, so such a call
                    // returns null.
                    return classProperty.GetValue(classObject, BindingFlags.GetProperty, null, null, null);
                }
                else if (bIsMethod)
                {
                    if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + " calling method " + memberName + " and returning", DebugLog.IndentType.Outdent); }
                    // With null args the method receives a null parameter list, which matches only
                    // parameterless methods. Otherwise the spread array is passed.
                    return classMethod.Invoke(classObject, System.Reflection.BindingFlags.InvokeMethod, null, args == null ? null : memberArgsArray, null);
                }

                // There were no better options selected for  the return result, so return null to caller to indicate failure to invoke anything
                if (debugLogFlag == 1) { DebugLog.LogDebugMessage(sLoggingPrefix + " returning null", DebugLog.IndentType.Outdent); }
                return null;
            }
            catch (Exception exp)
            {
                // Exceptions are logged only when DebugLog.IsDebug is set, regardless of
                // debugLogFlag. An exception thrown by the invoked member arrives here wrapped in
                // TargetInvocationException.
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in DynamicInvoke, The member is: " + memberName + ", the details are:" + Environment.NewLine + exp.ToString()); }
                return null;
            }
        }

        /// <summary>
        /// classKey must be built the way Invoke builds it, assemblyName + "_" + className with the
        /// same spelling, or nothing is removed. Only the cached instance goes; the type, the
        /// assembly and the resolved members stay. The next call that needs an instance creates a
        /// new one.
        /// </summary>
        public static void Cleanup(string detectionAssembly, string classKey)
        {
            // This function came from the HPSupportFramework:MRMKSvcCFgEntryCmd, and changes are shown as followed:
            // Change AppName to assembly; Change BName to className; use ClassInstanceReferences not ClassReferences
            try
            {
                lock (ClassInstanceReferences)
                {
                    if (ClassInstanceReferences.ContainsKey(classKey))
                    {
                        ClassInstanceReferences.Remove(classKey);
                    }
                }
            }
            catch (Exception exp)
            {
                if (debugLogFlag == 1) { DebugLog.LogDebugMessage("DynamicInvoke.Cleanup:  exception: " + exp.Message); }
            }
        }
    }
}
