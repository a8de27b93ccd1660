/*
 * Finds the newest installed copy of the analyzer software from the machine registry and works out
 * its per-user settings folder. GetLatestInstalledVsaInfo walks every version subkey and keeps the
 * highest Build value whose install folder exists on disk. It then calls GetUserSettingsPath with
 * that folder.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace Agilent.Interceptor.Framework
{
    public class VsaUtilities
    {
        /// <summary>
        /// Result of the search. A BuildNumber of 0.0.0 with null paths means no usable
        /// installation was found.
        /// </summary>
        public struct VsaVersionInfo
        {
            public System.Version BuildNumber;
            public DirectoryInfo InstallPath;
            public string UserSettingsPath;
            
            public VsaVersionInfo(System.Version buildNumber, DirectoryInfo installPath, string userSettingsPath)
            {
                BuildNumber = buildNumber;
                InstallPath = installPath;
                UserSettingsPath = userSettingsPath;
            }
        }
        
        public static VsaVersionInfo GetLatestInstalledVsaInfo()
        {
            // Return properties of the latest version of VSA that has been installed
            VsaVersionInfo latestVersionInfo = new VsaVersionInfo(new System.Version("0.0.0"), null, null);
            
            // Open registry key where VSA install path and versions are stored
            RegistryKey interceptKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Agilent\VSA\Installation");
            // If the installation key is missing, this throws. If the key exists but has no usable
            // versions, the 0.0.0 result is returned instead.
            if (interceptKey == null)
                throw new ApplicationException("No installations of VSA were found in the registry under HKEY_LOCAL_MACHINE\\SOFTWARE\\Agilent\\VSA\\Installation");
            
            // Enumerate all installs
            string[] installVersions = interceptKey.GetSubKeyNames();
            foreach (string version in installVersions)
            {
                try
                {
                    RegistryKey versionKey = interceptKey.OpenSubKey(version);

                    // A missing Build value counts as 0.0.0. A malformed one makes the Version
                    // constructor throw, and the catch below rethrows that with the subkey name.
                    System.Version latestBuildNumber = new System.Version(versionKey.GetValue("Build", "0.0.0").ToString());
                    
                    // The comparison is <= 0, so an equal build also replaces the current choice
                    // and the later subkey wins. A newer build whose install folder does not exist
                    // is ignored.
                    if (latestVersionInfo.BuildNumber.CompareTo(latestBuildNumber) <= 0)
                    {
                        string installPath = versionKey.GetValue("InstallFolderVSA", "").ToString();
                        if (Directory.Exists(installPath))
                        {
                            latestVersionInfo.InstallPath = new DirectoryInfo(installPath);
                            latestVersionInfo.BuildNumber = latestBuildNumber;
                            latestVersionInfo.UserSettingsPath = GetUserSettingsPath(installPath);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure on any one subkey ends the whole search rather than skipping that
                    // version.
                    throw new ApplicationException("Error determinining latest installed version of VSA.  " 
                        + "Registry key: " + version + ".  " + e.Message);
                }
            }
            
            return latestVersionInfo;
        }
        
        public static string GetUserSettingsPath(string installPath)
        {
            // installPath assumes a string similar to: "C:\Program Files\<vendor>\89600B VSA 6.1"

            // Get the user's settings folder for the version of VSA being executed

            // Note: following code works for VSA version 6.1.  May need to change with other versions.
            string vsaUserFolder = "89600B VSA ";
            // Fallback result: the Personal folder, then the vendor folder, then the trimmed
            // prefix. It is used when no path segment starts with the prefix.
            string userSettingsPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Agilent", vsaUserFolder.Trim());
            
            string[] pathSubfolders = installPath.Split('\\');
            foreach (string folder in pathSubfolders)
            {
                // The prefix includes its trailing space. For a segment made of the prefix
                // followed by "6.1", versionNumber becomes "6.1" and the result gains a final
                // "6.1" folder.
                if (folder.StartsWith(vsaUserFolder))
                {
                    string versionNumber = folder.Substring(vsaUserFolder.Length);
                    userSettingsPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Agilent", vsaUserFolder.Trim(), versionNumber);
                    break;
                }
            }

            return userSettingsPath;
        }
    }
}
