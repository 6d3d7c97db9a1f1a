/*
 * Wraps a System.ServiceProcess.ServiceController for COM clients and adds two lookups that class
 * lacks. ExecutablePath reads the service's ImagePath under
 * HKLM\SYSTEM\CurrentControlSet\Services, strips quotes or trailing arguments and expands
 * environment variables. Version builds on ExecutablePath and returns that executable's file
 * version as four integers. Both read the registry, and Version also the file, on every call.
 */
using ZALDEDEX.Logging;
using System;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace SYREREX
{
    /// <summary>
    /// Implements COM Interface of System.ServiceController
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IServiceController), typeof(IAOBase))]
    [System.Runtime.InteropServices.Guid("5CCF4F85-DC81-4A30-95BF-1BBBCAD42ECF")]
    public sealed class ServiceController : AOBase, IServiceController
    {
        /// <summary>
        /// Set once in the constructor; this wrapper never creates a service controller of its own.
        /// </summary>
        readonly System.ServiceProcess.ServiceController serviceController;

        internal ServiceController(System.ServiceProcess.ServiceController serviceController)
        {
            Logger.Log.Info("ServiceController create ...");

            this.serviceController = serviceController;
        }

        public string ServiceName
        {
            get { return serviceController.ServiceName; }
        }

        public string DisplayName
        {
            get { return serviceController.DisplayName; }
        }

        public ServiceControllerStatus Status
        {
            get { return (ServiceControllerStatus) serviceController.Status; }
        }

        public String ExecutablePath
        {
            get
            {
                var keyname = "SYSTEM\\CurrentControlSet\\Services\\" + ServiceName;
                RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default).OpenSubKey(keyname);
                // The default registry view is tried first. If the key is missing there, the
                // 64-bit view is tried, and if that also fails the error is logged and an empty
                // string returned.
                if (key == null)
                {
                    key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(keyname);
                    if (key == null)
                    {
                        Logger.Log.Error("oh, oh auch nicht in Reg64...");
                        return String.Empty;
                    }                 
                }
                var registryData = key.GetValue("ImagePath").ToString();
                key.Close();

                if (registryData.StartsWith("\""))
                {
                    // Keeps the text between the first pair of quotes; for example,
                    // "C:\Svc\app.exe" -run gives C:\Svc\app.exe.
                    registryData = Regex.Match(registryData, "\"([^\"]+)\"").Groups[1].Value;
                }
                else
                {
                    // For an unquoted path with arguments, only the text up to the first ".exe"
                    // followed by whitespace or the end is kept.
                    var exeMatch = Regex.Match(registryData, @"^(.+?\.exe)(\s|$)", RegexOptions.IgnoreCase);
                    // For example, C:\Svc\app.exe -run gives C:\Svc\app.exe. If no ".exe" match is
                    // found, the value is kept whole.
                    if (exeMatch.Success)
                        registryData = exeMatch.Groups[1].Value;
                }

                // Expands variables such as %SystemRoot%.
                return Environment.ExpandEnvironmentVariables(registryData);
            }
        }

        public Int32[] Version
        {
            get
            {
                // Reads ExecutablePath again, so the registry lookup is repeated on every call.
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(ExecutablePath);
                if (myFileVersionInfo == null)
                    return new Int32[] { -1, -1, -1, -1 };
                // The elements are ordered major, minor, build, private.
                return new Int32[] {
                    myFileVersionInfo.FileMajorPart, myFileVersionInfo.FileMinorPart, myFileVersionInfo.FileBuildPart, myFileVersionInfo.FilePrivatePart };
            }
        }

    }
}
