/*
 * Builds, once per process in the static constructor, maps from class IDs to the full type name
 * and to the file path of the declaring class. It fills them by loading every .exe and .dll beside
 * the entry assembly and reading the public _ClassID field of each class. The two lookup methods
 * read those maps and return null for an ID that is not registered. Load and read failures are
 * printed to the console and skipped, and when two classes share an ID the first one registered is
 * kept.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;

namespace VELNENEX.Core
{
    public static class ClassIDs
    {
        /// <summary>
        /// Both maps get the same keys, since the scan adds an ID to both or to neither.
        /// </summary>
        private static Dictionary<ObjectID, string> _m_PrebuiltType;
        private static Dictionary<ObjectID, string> _m_AssemblyName;

        static ClassIDs()
        {
            _m_PrebuiltType = new Dictionary<ObjectID, string>();
            _m_AssemblyName = new Dictionary<ObjectID, string>();

            _m_AssemblyName.Clear();
            _m_PrebuiltType.Clear();

            ReadClassIDsFromAllAssemblies();
        }

        /// <summary>
        /// Returns the Type of a prebuilt class.
        /// </summary>
        /// <param name="objectID">ObjectID of the class</param>
        /// <returns>Type</returns>
        public static string GetPrebuiltTypeFromClassID(ObjectID objectID)
        {
            try
            {
                // An unknown ID throws KeyNotFoundException, which is caught, so null means not
                // registered.
                return _m_PrebuiltType[objectID];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the name of the assembly that contains a type that is identified by the class ID
        /// </summary>
        /// <param name="objectID">ObjectID of the class</param>
        /// <returns>Type</returns>
        public static string GetAssemblyNameFromClassID(ObjectID objectID)
        {
            try
            {
                return _m_AssemblyName[objectID];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Walks through all assemblies and builds up a cache of ClassIDs prebuilt classes.
        /// </summary>
        private static void ReadClassIDsFromAllAssemblies()
        {
            Stopwatch st = new Stopwatch();
            st.Reset();
            st.Start();

            Console.WriteLine("[INFO] Reading _ClassIDs from assemblies.");

            // Scans the entry assembly's folder, not the current directory.
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            string[] dlllist = Directory.GetFiles(path, "*.dll");
            string[] exelist = Directory.GetFiles(path, "*.exe");
            string[] filelist;

            filelist = new string[dlllist.Length + exelist.Length];

            // Executables are placed before libraries, so when an .exe and a .dll declare the same
            // class ID, the class from the .exe is kept.
            exelist.CopyTo(filelist, 0);
            dlllist.CopyTo(filelist, exelist.Length);

            foreach (string file in filelist)
            {
                ReadClassIDsFromAssembly(file);
            }

            st.Stop();
            // Integer division truncates, so 2500 ms is reported as 2 seconds.
            Console.WriteLine("[INFO] Reading _ClassIDs finished in " + (st.ElapsedMilliseconds / 1000).ToString() + " seconds.");
        }

        /// <summary>
        /// Reads classIDs and assemblynames from an assembly and adds them to the cache.
        /// </summary>
        /// <param name="fileName">full path and name of the assembly</param>
        private static void ReadClassIDsFromAssembly(string fileName)
        {
            Assembly asm = null;

            try
            {
                asm = Assembly.LoadFrom(fileName);
            }
            catch
            {
                Console.WriteLine("ERROR Can't load assembly {0}.", fileName);
                return;
            }

            Type[] types = null;

            try
            {
                // If any type in the assembly cannot be loaded, GetTypes throws and the whole file
                // is skipped.
                types = asm.GetTypes();
            }
            catch
            {
                Console.WriteLine("ERROR Can't read types from assembly {0}.", fileName);
                return;
            }

            foreach (Type ct in types)
            {
                if (ct.IsClass)
                {
                    try
                    {
                        // Without binding flags GetField finds only public fields, so a non-public
                        // _ClassID is not registered.
                        FieldInfo fi = ct.GetField("_ClassID");

                        if (fi != null)
                        {
                            // GetValue with null reads a static field; an instance field or a
                            // field of another type throws, and the catch below prints the message
                            // and moves on to the next class.
                            ObjectID classID = (ObjectID) fi.GetValue(null);

                            // A later class with an already registered ID is reported and not
                            // added.
                            if ((null != GetAssemblyNameFromClassID(classID)) || (null != GetPrebuiltTypeFromClassID(classID)))
                            {
                                Console.WriteLine("ERROR Two classes with ClassID {0} found!", classID.ToString());
                                Console.WriteLine("     -> " + ct.FullName + " in " + fileName);
                                Console.WriteLine("     -> " + GetPrebuiltTypeFromClassID(classID) + " in " + GetAssemblyNameFromClassID(classID));
                                continue;
                            }

                            _m_PrebuiltType.Add(classID, ct.FullName);
                            _m_AssemblyName.Add(classID, fileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("ERROR " + ex.Message);
                    }
                }
            }
        }
    }
}
