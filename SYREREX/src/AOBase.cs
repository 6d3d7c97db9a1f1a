/*
 * Provides the base for automation objects: a one-time process setup, error reporting that stores
 * an error code before throwing, a registry scan for registered type libraries, and access to
 * properties by name. Name-based access merges the public properties of the object itself with
 * those of m_WrappedObject into one dictionary, built lazily on first use. On a name clash, the
 * object's own property wins. GetProperty and SetProperty look the name up and call the reflected
 * getter or setter on whichever object owns it. Because the dictionary is built only once,
 * m_WrappedObject must be set before the first call to Properties, GetProperty or SetProperty;
 * later changes to it are not picked up.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Authentication;
using System.Threading;

namespace SYREREX
{
    /// <summary>
    /// The automation object base class
    /// </summary>
    public abstract class AOBase : IAOBase
    {
        private static bool initialized = false;
        internal static void InitializeAO()
        {
            // The body runs once per process, guarded by the static flag, and both AOBase and
            // AOControl constructors call it.
            if (!initialized)
            {
                ZALDEDEX.Util.AddPathAndProbingFromConfig();
                initialized = true;
                // A thread's Name can be set only once, so an already named thread is left alone.
                if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = "Main";
                ZALDEDEX.IOException.AutoLog = true;
            }
        }

        protected string helpLink = string.Empty;

        protected object m_WrappedObject;

        protected ErrCode lastError;



        /// <summary>
        /// Every derived automation object gets the shared setup through this constructor.
        /// </summary>
        public AOBase() { InitializeAO(); }


        /// <summary>
        /// Get the list of type libarries for registration
        /// </summary>
        /// <param name="AOVersion"></param>
        /// <returns></returns>
        public static List<RegistryKey> GetRegisteredTypeLibs(string AOVersion = "1.2")
        {
            // For the default version this is "ELVIFEN AutomationObjects v1.2", compared against
            // the default value of the version subkey.
            string libName = "ELVIFEN AutomationObjects v" + AOVersion;
            RegistryKey Win32TypeLibRegistryKeys = Registry.ClassesRoot.OpenSubKey("TypeLib", true);
            List<RegistryKey> regTlibs = new List<RegistryKey>();
            foreach (string subKeyName in Win32TypeLibRegistryKeys.GetSubKeyNames())
                try
                {
                    RegistryKey typeLibRegistryKey = Win32TypeLibRegistryKeys.OpenSubKey(subKeyName);
                    // A TypeLib entry without this version subkey or default value throws, and the
                    // empty catch skips it. The keys that match are returned still open, and the
                    // caller owns them.
                    if (typeLibRegistryKey.OpenSubKey(AOVersion).GetValue(null).ToString() == libName) regTlibs.Add(typeLibRegistryKey);
                }
                catch { }
            return regTlibs;
        }

        public string HelpLink { get { return helpLink; } set { helpLink = value; } }
        public ErrCode LastError { get { return lastError; } }


        /// <summary>
        /// Raise an exception with approriate error code
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="ErrNo"></param>
        public void ThrowException(string Message, ErrCode ErrNo)
        {
            System.Exception ex = new Exception(Message);
            // The code is recorded before throwing so that LastError still reports it after the
            // caller catches the exception.
            lastError = ErrNo;
            ex.HelpLink = string.Empty;
            Logger.Log.Error(string.Format("{0}: {1}", ErrNo, Message));
            throw ex;
        }

        /// <summary>
        /// Pairs the object that owns a property with its PropertyInfo, so one lookup serves both
        /// this object and the wrapped object.
        /// </summary>
        private struct ObjProp
        {
            public readonly object obj;
            public readonly PropertyInfo pi;
            public ObjProp(object O, PropertyInfo P) { obj = O; pi = P; }
        };

        /// <summary>
        /// Hilfsdictionary, um alle Eigenschaften des Wrapped-Objektes (portly ILRConnection) erreichbar zu halten.
        /// </summary>
        private Dictionary<string, ObjProp> m_PropertyDict;

        /// <summary>
        /// Property to get the PropertyDict.
        /// </summary>
        private Dictionary<string, ObjProp> PropertyDict
        {
            get
            {
                if (m_PropertyDict == null)
                {
                    m_PropertyDict = new Dictionary<string, ObjProp>();
                    // GetProperties returns only public properties, so non-public members such as
                    // ELVIFEN42Device are not reachable by name.
                    PropertyInfo[] rgPropInfos = this.GetType().GetProperties();
                    foreach (PropertyInfo rgPropInfo in rgPropInfos)
                    {
                        m_PropertyDict.Add(rgPropInfo.Name, new ObjProp(this, rgPropInfo));
                    }
                    if (m_WrappedObject != null)
                    {
                        rgPropInfos = m_WrappedObject.GetType().GetProperties();
                        foreach (PropertyInfo rgPropInfo in rgPropInfos)
                        {
                            // Skipping existing names lets this object's properties take
                            // precedence: a wrapped property named HelpLink, for example, stays
                            // unreachable.
                            if (!m_PropertyDict.ContainsKey(rgPropInfo.Name)) m_PropertyDict.Add(rgPropInfo.Name, new ObjProp(m_WrappedObject, rgPropInfo));
                        }
                    }
                }
                return m_PropertyDict;
            }
        }

        public string[] Properties
        {
            get
            {
                List<string> p = PropertyDict.Keys.ToList();
                // Sorted so callers get a stable, alphabetical list of property names.
                p.Sort();
                return p.ToArray();
            }
        }

        public object GetProperty(string propertyName)
        {
            ObjProp objProp;
            // The lookup is case-sensitive, and an unknown name throws KeyNotFoundException.
            objProp = PropertyDict[propertyName];
            return objProp.pi.GetValue(objProp.obj, null);
        }

        public void SetProperty(string propertyName, object propertyValue)
        {
            ObjProp objProp;
            objProp = PropertyDict[propertyName];
            // The value must fit the property's type, and a property without a setter makes
            // SetValue throw.
            objProp.pi.SetValue(objProp.obj, propertyValue, null);
        }
    }
}
