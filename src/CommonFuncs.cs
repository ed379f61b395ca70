/*
 * Static helpers for an installer. It validates and normalises a local install path, builds a
 * random SecureString password, and checks registry values under HKLM. Most cryptographic work is
 * forwarded through MethodHandler.RunStaticMethod: encrypting a SecureString, and generating,
 * validating, loading and exporting a system key. That call takes an assembly name, a type name, a
 * method name and a dictionary keyed by argument name, and its object result is cast back to the
 * expected type. RetrieveSystemKey(GlobalPropertyStore) prefers the key already held in the global
 * properties and caches any key it reads from the registry there. The cipher-text helpers read
 * binary registry values and return them as Base64 text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.IO;
using System.Xml.Linq;
using InstallTools.ADHelpers;
using Microsoft.Win32;
using InstallTools;
using BrokerRequests;
using Installer.InstallTools;
using Installer.InstallerUtil;
using System.Runtime.InteropServices;
using Constants;

namespace Installer
{
    public class CommonFuncs
    {
        /// <summary>
        /// Name of the HKLM registry value holding the Windows users' cipher text; used by
        /// WindowsCipherTextExists and LoadWindowsCipherText.
        /// </summary>
        private static string windowsCipherKey = "WindowsUsersCipherTextPassword";
        /// <summary>
        /// Name of the HKLM registry value holding the SQL service accounts' cipher text; used by
        /// SqlCipherTextExists and LoadSQLCipherText.
        /// </summary>
        private static string sqlCipherKey = "SQLServiceAccountsCipherTextPassword";
        
        /// <summary>
        /// Win32 shell function that reports whether a path is a network path; used below to reject
        /// network install locations.
        /// </summary>
        [DllImport("shlwapi.dll")]
        private static extern bool PathIsNetworkPath(string pszPath);
        /// <summary>
        /// Returns true only if the path parses, contains no '#' or '/', is not a network path and,
        /// when checkDrive is set, names an existing fixed drive. On success the ref path is
        /// rewritten into rooted form. Every exception, including a null path, is reported as false
        /// rather than thrown.
        /// </summary>
        public static bool IsPathFormatValid(ref string path, bool checkDrive = true)
        {
            try
            {
                // The trimmed value reaches the caller through ref even when a later check fails.
                path = path.Trim();
                try{
                    // Used only as a syntax check: GetFullPath throws on a malformed path, and its
                    // result is discarded.
                    System.IO.Path.GetFullPath(path);
                }
                catch (Exception){
                    return false;
                }
                //check path chars for invalid characters
                string[] InvalidCharacters = new string[]{"#", "/"};

                // Each character is compared against each forbidden entry, so only backslash
                // separators are accepted and '#' is refused anywhere.
                foreach (char c in path)
                {
                    foreach (string invalidChar in InvalidCharacters)
                    {
                        if (invalidChar.Equals(c.ToString()))
                        {
                            return false;
                        }
                    }
                }

                // attempt to create a DriveInfo object to validate the path and get the drive type
                if (CommonFuncs.PathIsNetworkPath(path))
                {
                    return false;
                }

                // DriveInfo takes the drive from the path's root; a path with no drive root makes
                // it throw, which the outer catch turns into false.
                var drive = new System.IO.DriveInfo(path);

                //check for valid drive letter
                if (checkDrive)
                {
                    // Compares drive names case-insensitively against the machine's drives, so
                    // 'd:\' matches 'D:\'.
                    if (DriveInfo.GetDrives()
                                    .Where(d => d.Name.ToLowerInvariant() == drive.Name.ToLowerInvariant())
                                    .Count() <= 0)
                    {
                        return false;
                    }

                    // Only fixed disks pass; removable, CD-ROM, RAM and other drive types are
                    // rejected by comparing the DriveType name as text.
                    if (drive.DriveType.ToString().ToLowerInvariant() != "fixed")
                    {
                        return false;
                    }
                }

                //according to our rules, they are not supported, so clean them up..
                if (path.Length >= 3)
                {
                    // A path such as 'C:foo' lacks the backslash after the colon. It is rebuilt
                    // from the drive root, so Combine('C:\', 'foo') gives 'C:\foo'.
                    if (path[2] != '\\')
                    {
                        path = System.IO.Path.GetFullPath(System.IO.Path.Combine(drive.RootDirectory.Name, path.Substring(2, path.Length - 2)));
                    }
                }
                else
                {
                    // Paths shorter than three characters, such as 'C:', become the drive root
                    // 'C:\'.
                    path = drive.RootDirectory.Name;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a password from a new lowercase GUID string (36 characters of hex digits and
        /// hyphens) plus 'AA!!', giving 40 characters that include uppercase and special
        /// characters.
        /// </summary>
        public static SecureString GenerateSecureStringGuid()
        {
            System.Guid guid = System.Guid.NewGuid();
            string s = guid.ToString().ToLower();

            // generate a new secure string containing the guid
            SecureString ss = new SecureString();
            foreach (char c in s)
                ss.AppendChar(c);

            // add a few characters to satisfy the system's char requirements
            ss.AppendChar('A'); // uppercase
            ss.AppendChar('A'); // uppercase
            ss.AppendChar('!'); // special
            ss.AppendChar('!'); // special

            return ss;
        }

        // All of the Crypto functions are now wrapped in MethodHandler calls because those assemblies are loaded at runtime.

        public static byte[] EncryptSecureString(string encryptionKey, SecureString ss)
        {
            // encrypt this secure string value
            Dictionary<string, object> parmDict = new Dictionary<string, object>();
            parmDict.Add("value", ss);
            parmDict.Add("purpose", Globals.c_EncryptionPurpose);
            parmDict.Add("encryptionKey", encryptionKey );
            // The assembly is named at runtime, so the arguments travel in a dictionary keyed by
            // parameter name. The purpose argument comes from Globals.c_EncryptionPurpose.
            return (byte[])MethodHandler.RunStaticMethod("Security.Cryptography", 
                                                            "ValreNex.Security.Cryptography.SymmetricEncryption.CryptoProvider", 
                                                            "EncryptSecureString", 
                                                            parmDict);
        }

        /// <summary>
        /// True only when the HKLM subkey opens and holds a value with the given name. A missing
        /// subkey gives false instead of an exception.
        /// </summary>
        public static bool RegistryValueExists(string regRoot, string regKey)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regRoot))
            {
                if (key != null)
                {
                    // Determine whether the specific registry value exists
                    if (key.GetValue(regKey) != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// True when setupType is AppServer, ApplicationServer, WebApp, Standalone or Primary,
        /// ignoring case; null or empty gives false. For example 'webapp' returns true and 'Client'
        /// returns false.
        /// </summary>
        public static bool SetupTypeGeneratesKey(string setupType)
        {
            bool keyGenerated = false;

            if (!String.IsNullOrEmpty(setupType))
            {
                keyGenerated = 
                    "AppServer|ApplicationServer|WebApp".Split('|').Contains(setupType, StringComparer.OrdinalIgnoreCase) || 
                    "Standalone|Primary".Split('|').Contains(setupType, StringComparer.OrdinalIgnoreCase);

            }
            return keyGenerated;
        }
        /// <summary>
        /// Asks the runtime-loaded key manager whether a system key is stored under the given
        /// registry key.
        /// </summary>
        public static bool SystemKeyAlreadyExists(string registryKey)
        {
            Dictionary<string, object> parmDict = new Dictionary<string, object>();
            parmDict.Add("registryKey", registryKey);

            return (bool)MethodHandler.RunStaticMethod("Security.Cryptography",
                                                            "ValreNex.Security.Cryptography.PmeKeyManager",
                                                            "SystemKeyExists",
                                                            parmDict);
        }
        public static string RetrieveSystemKey( string registryKey )
        {
            Dictionary<string, object> parmDict = new Dictionary<string, object>();
            parmDict.Add("registryKey", registryKey );
            
            return (string)MethodHandler.RunStaticMethod("Security.Cryptography",
                                                            "ValreNex.Security.Cryptography.PmeKeyManager",
                                                            "RetrieveSystemKey",
                                                            parmDict);
        }

        /// <summary>
        /// Looks first in GlobalAdvancedEncryptionKey, then in the registry under '&lt;brand
        /// root&gt;\&lt;display version&gt;'; root 'Software\Brand' with version '5.1' reads
        /// 'Software\Brand\5.1'. Throws ArgumentNullException when both are empty. Otherwise the
        /// key found is written back, so later calls skip the registry.
        /// </summary>
        public static string RetrieveSystemKey(GlobalPropertyStore globalProperties )
        {
            string encryptionKey = globalProperties.GlobalAdvancedEncryptionKey;
            if (String.IsNullOrEmpty(encryptionKey))
            {
                encryptionKey = CommonFuncs.RetrieveSystemKey(string.Format("{0}\\{1}", globalProperties.GlobalBrandRegistryRoot, globalProperties.GlobalDisplayVersion));
            }

            if (String.IsNullOrEmpty(encryptionKey))
            {
                throw new ArgumentNullException("encryptionKey", "Could not find encryption key");
            }

            // store the encryption key in global state for later use (when upgrading).
            globalProperties.GlobalAdvancedEncryptionKey = encryptionKey;

            return encryptionKey;
        }
        public static string GenerateSystemKey()
        {
            // The generated key comes back as an object and is converted with ToString.
            return MethodHandler.RunStaticMethod("Security.Cryptography",
                                                            "ValreNex.Security.Cryptography.KeyManager",
                                                            "GenerateKey",
                                                            null).ToString();
        }
        /// <summary>
        /// Checks that the name is non-empty and the file exists before calling the runtime
        /// validator; otherwise returns false without loading it.
        /// </summary>
        public static bool KeyFileIsValid( string fileName )
        {
            bool retVal = false;
            if (!String.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                Dictionary<string, object> parmDict = new Dictionary<string, object>();
                parmDict.Add("fileName", fileName);

                retVal = (bool)MethodHandler.RunStaticMethod("Security.Cryptography",
                                                             "ValreNex.Security.Cryptography.KeyManager",
                                                             "ValidateKeyFile",
                                                             parmDict);
            }
            return retVal;
        }
        public static string ExtractSystemKeyFromFile(string fileName)
        {
            Dictionary<string, object> parmDict = new Dictionary<string, object>();
            parmDict.Add("fileName", fileName);
                
            return (string)MethodHandler.RunStaticMethod("Security.Cryptography",
                                                            "ValreNex.Security.Cryptography.KeyManager",
                                                            "ExtractKeyFromFile",
                                                            parmDict);
        }
        /// <summary>
        /// Writes key to fileName through the target's ExportKeyFromString method and returns its
        /// bool result.
        /// </summary>
        public static bool ExportKeyToFile(string key, string fileName)
        {
            Dictionary<string, object> parmDict = new Dictionary<string, object>();
            parmDict.Add("key", key);
            parmDict.Add("fileName", fileName);

            return (bool)MethodHandler.RunStaticMethod("Security.Cryptography",
                                                        "ValreNex.Security.Cryptography.KeyManager",
                                                        "ExportKeyFromString",
                                                        parmDict);
        }
        public static bool WindowsCipherTextExists(string regKey)
        {
            return RegistryValueExists(regKey, windowsCipherKey);
        }
        public static string LoadWindowsCipherText(string regKey)
        {
            return LoadCipherTextValueFromRegistry(regKey, windowsCipherKey);
        }
        public static bool SqlCipherTextExists(string regKey)
        {
            return RegistryValueExists(regKey, sqlCipherKey);
        }
        public static string LoadSQLCipherText(string regKey)
        {
            return LoadCipherTextValueFromRegistry(regKey, sqlCipherKey);
        }
        /// <summary>
        /// Reads a binary value under HKLM\regKey and returns it Base64-encoded, or an empty string
        /// when the value is absent. The subkey itself must exist, since key is used without a null
        /// check.
        /// </summary>
        private static string LoadCipherTextValueFromRegistry(string regKey, string valueName)
        {
            string result = string.Empty;
            byte[] cipherText;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey))
            {
                // The cast requires a binary (byte array) registry value; a value of another type
                // throws InvalidCastException.
                cipherText = (byte[])key.GetValue(valueName);
            }
            if (cipherText != null) { result = Convert.ToBase64String(cipherText); }
            return result;
        }

        /// <summary>
        /// Name, display name and description of one authentication-type entry, filled from XML
        /// attributes.
        /// </summary>
        public class ComboListItem
        {
            public string Name { get; set; }
            public string UIName { get; set; }
            public string Description { get; set; }
        }
        /// <summary>
        /// Reads each AuthenticationTypeItem under the SQLCombo child, in document order, into a
        /// list. A missing SQLCombo element or a missing attribute throws NullReferenceException.
        /// </summary>
        public static IEnumerable<ComboListItem> GetAuthTypeComboObject(XElement xmlPageConfig)
        {
            return xmlPageConfig.Element("SQLCombo")
                    .Elements("AuthenticationTypeItem")
                    .Select(x => new ComboListItem()
                    {
                        Name = x.Attribute("Name").Value,
                        UIName = x.Attribute("UIName").Value,
                        Description = x.Attribute("Description").Value
                    }).ToList<ComboListItem>();
        }
    }
}
