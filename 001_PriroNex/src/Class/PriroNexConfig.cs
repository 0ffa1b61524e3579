/*
 * Keeps a per-user copy of the application's settings config under the roaming application data
 * folder and gives typed get and set access to its userSettings entries. On first use, the single
 * instance checks any existing user copy and deletes it if it cannot be read as XML. It then
 * recreates the copy from the config file beside the assembly and opens it with
 * ConfigurationManager. Next it walks the stored Version through a chain of upgrade steps that
 * add, remove or replace keys, writes the final version back and saves. Later reads and writes go
 * through the shared userSetting collection, and changes reach disk only when SaveRegistryValue is
 * called.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.ComponentModel;
using System.Xml;
using System.Diagnostics;
using System.IO;

namespace PriroNex.Class
{
    /// <summary>
    /// Only reachable through Instance, since the constructor has no access modifier and is
    /// therefore private, so every caller works on the one loaded collection.
    /// </summary>
    public class PriroNexConfig
    {
        /// <summary>
        /// Opened configuration for the user copy; the constructor and ReLoadUserSettings replace
        /// it, and SaveRegistryValue writes it to disk.
        /// </summary>
        private static Configuration userConfig;
        /// <summary>
        /// Entries of the PriroNex.Properties.Settings section inside userConfig; it stays null if
        /// the userSettings group was absent when the constructor ran, and then
        /// GetRegistryValue(name) returns only its fallbacks.
        /// </summary>
        private SettingElementCollection userSetting;
        private static PriroNexConfig _instance;
        /// <summary>
        /// Folder holding the user copy of the config, set once in the constructor;
        /// ReLoadUserSettings combines it with configName to find the file again.
        /// </summary>
        public string DataPath = string.Empty;
        private string programName;
        private string configName;
        private string executablePath;

        PriroNexConfig()
        {
            bool writeError = false;
            // Normalizes the assembly path to an .exe name, so a location such as App.dll becomes
            // App.exe. That name then feeds the program name, the config name App.exe.config and
            // the data folder name App.
            executablePath = Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, ".exe");
            programName = Path.GetFileName(executablePath);
            configName= programName + ".config";
            DataPath = Path.Combine(Path.GetDirectoryName(GetUserAppDataPath()), Path.GetFileNameWithoutExtension(executablePath));
            string fileN = Path.Combine(DataPath, configName);
            // A file that exists but fails XML reading is deleted and flagged through writeError.
            // The copy step below then recreates it, and a Database entry later records the error.
            if (File.Exists(fileN))
            {
                if (!XMLValidator(fileN))
                {
                    writeError = true;
                    try
                    {
                        // A failed delete is ignored; the file then still exists, so the copy step
                        // below is skipped.
                        File.Delete(fileN);
                    }
                    catch
                    {
                    }
                }
            }
            // Seeds the user copy from the shipped config, preferring the file named after the
            // assembly path (App.dll.config) over the one named after the .exe path; if neither
            // exists, no file is created here.
            if (!File.Exists(fileN))
            {
                if (File.Exists(Assembly.GetExecutingAssembly().Location + ".config"))
                {
                    if (!Directory.Exists(Path.GetDirectoryName(fileN)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(fileN));
                    }
                    // Runs only when the target is absent, so File.Copy needs no overwrite flag.
                    File.Copy(Assembly.GetExecutingAssembly().Location + ".config", fileN);
                }
                else if (File.Exists(executablePath+".config"))
                {
                    if (!Directory.Exists(Path.GetDirectoryName(fileN)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(fileN));
                    }
                    File.Copy(executablePath + ".config", fileN);
                }
            }
            // Setting attributes to Normal clears a read-only flag the shipped file may pass on to
            // the copy, so Save can later write it.
            if (File.Exists(fileN))
            {
                try
                {
                    File.SetAttributes(fileN, FileAttributes.Normal);
                }
                catch
                {
                }
            }

            // Opens the user copy as if it were the exe config; ConfigurationUserLevel.None means
            // no separate roaming or local user file is merged in.
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = fileN;
            userConfig = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            
            // When the group is missing, nothing below runs: no migration, no version write and no
            // save.
            ConfigurationSectionGroup appSectionGroup = userConfig.GetSectionGroup("userSettings");
            if (appSectionGroup != null)
            {
                ClientSettingsSection appSettingsSection = (ClientSettingsSection)appSectionGroup.Sections["PriroNex.Properties.Settings"];
                // ForceSave makes Save write this section even when nothing in it was marked as
                // changed.
                appSettingsSection.SectionInformation.ForceSave = true;
                userSetting = appSettingsSection.Settings;
                string version = GetRegistryValue<string>(userSetting, "Version");
                if (version.Trim() == "1.0.0.0")
                {
                    try
                    {
                        AddRegistryKey("PreviewZoom", "1");
                        AddRegistryKey("PlayZoom", "1");
                        version = "1.0.0.1";
                    }
                    catch { }
                }
                if (version.Trim() == "1.0.0.1")
                {
                    try
                    {
                        AddRegistryKey("DeactiveItemBacground", "0xFFE4EFF8");
                        AddRegistryKey("ActiveItemBacground", "0xFF3B8B33");
                        version = "1.0.0.2";
                    }
                    catch { }
                }
                if (version.Trim() == "1.0.0.2")
                {
                    try
                    {
                        // The old keys are removed and the new names are added with default
                        // values, so anything stored under the old names is not carried over.
                        RemoveRegistryKey(userSetting, "DeactiveItemBacground");
                        RemoveRegistryKey(userSetting, "ActiveItemBacground");
                        AddRegistryKey("DeactiveItemBackground", "0xFFE4EFF8");
                        AddRegistryKey("ActiveItemBackground", "0xFF3B8B33");
                        version = "1.0.0.3";
                    }
                    catch { }
                }
                if (version.Trim() == "1.0.0.3")
                {
                    try
                    {
                        AddRegistryKey("HeaderBackground", "0xFFFFFFFF");
                        version = "1.0.0.4";
                    }
                    catch { }
                }
                if (version.Trim() == "1.0.0.4")
                {
                    try
                    {
                        // Password is dropped and Pwd added empty, so a value stored under
                        // Password is not carried over.
                        RemoveRegistryKey(userSetting, "Password");
                        AddRegistryKey("Pwd", "");
                        version = "1.0.0.5";
                    }
                    catch { }
                }
                if (version.Trim() == "1.0.0.5")
                {
                    try
                    {
                        AddRegistryKey("SoftwareRender", false.ToString());
                        // Labels need not be consecutive; a step only has to name the exact label
                        // the next step tests.
                        version = "1.0.6.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.0.6.0")
                {
                    try
                    {
                        AddRegistryKey("FalconVersion", false.ToString());
                        version = "1.0.16.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.0.16.0")
                {
                    try
                    {
                        AddRegistryKey("TimePrecision", TimePrecision.Cents.ToString());
                        version = "1.0.26.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.0.26.0")
                {
                    try
                    {
                        AddRegistryKey("WindowBackground", "0x00000000");
                        version = "1.2.6.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.6.0")
                {
                    try
                    {
                        AddRegistryKey("ShowSplash", true.ToString());
                        version = "1.2.8.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.8.0")
                {
                    try
                    {
                        AddRegistryKey("XScale", "1");
                        AddRegistryKey("YScale", "1");
                        version = "1.2.13.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.13.0")
                {
                    try
                    {
                        AddRegistryKey("TextFileConnection", string.Empty);
                        version = "1.2.19.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.19.0")
                {
                    try
                    {
                        AddRegistryKey("MaxProducerThread", "1");
                        version = "1.2.19.1";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.19.1")
                {
                    try
                    {
                        AddRegistryKey("DatabaseConnection", string.Empty);
                        // Stored as the enum's integer value in text, unlike TimePrecision and
                        // PointPrecision, which are stored by member name.
                        AddRegistryKey("DatabaseType", ((int)DataAccess.DatabaseType.SqlServer).ToString());
                        AddRegistryKey("SQLRaceString", string.Empty);
                        AddRegistryKey("SQLRaceRun", "0");
                        version = "1.2.19.2";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.19.2")
                {
                    try
                    {
                        AddRegistryKey("BlockedActiveItemBackground", "0xFFA8BFB4");
                        AddRegistryKey("BlockedDeactiveItemBackground", "0xFF9EABBF");
                        version = "1.2.30.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.30.0")
                {
                    try
                    {
                        AddRegistryKey("DivingVersion", false.ToString());
                        version = "1.2.33.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.33.0")
                {
                    try
                    {
                        AddRegistryKey("ShootingVersion", false.ToString());
                        version = "1.2.35.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.35.0")
                {
                    try
                    {
                        AddRegistryKey("LastLoadedFile",string.Empty);
                        version = "1.2.37.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.37.0")
                {
                    try
                    {
                        AddRegistryKey("LastWindowsType", ((int)WindowType.AllPlayWindows).ToString());
                        version = "1.2.58.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.58.0")
                {
                    try
                    {
                        AddRegistryKey("WebcamName",string.Empty);
                        version = "1.2.64.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.64.0")
                {
                    try
                    {
                        AddRegistryKey("MinimumPollingTimer", "0");
                        version = "1.2.73.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.73.0")
                {
                    try
                    {
                        AddRegistryKey("GlobalPollingTimer", "0");
                        version = "1.2.74.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.74.0")
                {
                    try
                    {
                        AddRegistryKey("BezierEasePoints", Class.BezierEase.toString());
                        version = "1.2.75.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.75.0")
                {
                    try
                    {
                        AddRegistryKey("FontFolder", string.Empty);
                        version = "1.2.76.0";
                    }
                    catch { }
                }
                if (version.Trim() == "1.2.76.0")
                {
                    try
                    {
                        AddRegistryKey("BackendType", ((int)BackendType.Standard).ToString());
                        version = "3.0.2.0";
                    }
                    catch { }
                }
                if (version.Trim() == "3.0.2.0")
                {
                    try
                    {
                        AddRegistryKey("PointPrecision", PointPrecision.Cents.ToString());
                        AddRegistryKey("RunningTimePrecision", RunningTimePrecision.Decimals.ToString());
                        version = "3.0.2.1";
                    }
                    catch { }
                }
                if (version.Trim() == "3.0.2.1")
                {
                    try
                    {
                        AddRegistryKey("FlagFolder",string.Empty);
                        AddRegistryKey("TimeMode", TimeMode.hh_mm_ss.ToString());
                        version = "3.1.3.3";
                    }
                    catch { }
                }
                if(version.Trim() == "3.1.3.3")
                {
                    try
                    {
                        AddRegistryKey("UseMaxFrameRate", false.ToString());
                        AddRegistryKey("UseExternalKey", true.ToString());
                        version = "3.1.3.4";
                    }
                    catch { }
                }
                if (version.Trim() == "3.1.3.4")
                {
                    try
                    {
                        AddRegistryKey("COMPortName", string.Empty);
                        AddRegistryKey("BaudRate", 9600.ToString());
                        version = "3.1.3.5";
                    }
                    catch { }
                }
                if (version.Trim() == "3.1.3.5")
                {
                    try
                    {
                        AddRegistryKey("DBTables", string.Empty);
                        version = "3.4.9.0";
                    }
                    catch { }
                }
                if (version.Trim() == "3.4.9.0")
                {
                    try
                    {
                        AddRegistryKey("ConnectionType", "0");
                        version = "3.5.28.0";
                    }
                    catch { }
                }
                if (version.Trim() == "3.5.28.0")
                {
                    try
                    {
                        AddRegistryKey("ServerPort", string.Empty);
                        version = "3.5.28.1";
                    }
                    catch { }
                }

                // Writes the reached version only if a Version entry already exists, since
                // SetRegistryValue never creates keys.
                SetRegistryValue<string>(userSetting, "Version", version);
            
                if (writeError)
                {
                    // Like Version, this is written only if a Database entry already exists in the
                    // freshly copied file.
                    SetRegistryValue<string>("Database", "Error");
                }
                // The constructor's only save; failures go to Trace alone, so the migration can
                // stay applied in memory without reaching disk.
                SaveRegistryValue();
            }
        }

        /// <summary>
        /// Builds &lt;roaming app data&gt;\&lt;company&gt;\&lt;version&gt; from the entry
        /// assembly's first AssemblyCompanyAttribute and its version; the constructor keeps only
        /// the parent of this path.
        /// </summary>
        private string GetUserAppDataPath()
        {
            string returnPath = string.Empty;
            Assembly assembly = Assembly.GetEntryAssembly();
            System.Type customAttribute = typeof(AssemblyCompanyAttribute);
            object[] attributes = assembly.GetCustomAttributes(customAttribute, false);
            AssemblyCompanyAttribute attribute = (AssemblyCompanyAttribute)attributes[0];
            string companyName = attribute.Company;
            returnPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + companyName;
            returnPath = System.IO.Path.Combine(returnPath, assembly.GetName().Version.ToString());
            return returnPath;
        }

        /// <summary>
        /// Function to reload file property
        /// </summary>
        public void ReLoadUserSettings()
        {
            // Rereads the user copy from disk and discards unsaved changes held in userSetting.
            // Unlike the constructor, it does no migration and expects the userSettings group and
            // the section to exist.
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = System.IO.Path.Combine(DataPath, configName);
            userConfig = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            ClientSettingsSection appSettingsSection = (ClientSettingsSection)userConfig.GetSectionGroup("userSettings").Sections["PriroNex.Properties.Settings"];
            appSettingsSection.SectionInformation.ForceSave = true;
            userSetting = appSettingsSection.Settings;
        }
        
        /// <summary>
        /// Set the setting by Name and Value
        /// </summary>
        /// <param name="name">Name of attribute</param>
        /// <param name="value">Value to Set</param>
        public void SetRegistryValue<T>(string name, T value)
        {
            // Converts with the invariant culture, so a double 1.5 is stored as 1.5 with a period.
            // Unknown names are ignored, and nothing is saved until SaveRegistryValue.
            TypeConverter cv = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
            if (userSetting.Get(name) != null)
            {
                userSetting.Get(name).Value.ValueXml.InnerText = cv.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture,value);
            }
        }

        /// <summary>
        /// To get the value of setting variable by name 
        /// </summary>
        /// <param name="name">Name of attribute</param>
        public T GetRegistryValue<T>(string name)
        {
            // Result order: a present value converted with the invariant culture, or an empty
            // string for a blank string value. On a missing key, a null collection or any
            // conversion error, it gives -1 for int, long, double and float, and false for bool.
            // Other types get the converter's result for an empty string, or for "-1" if that
            // throws.
            TypeConverter cv = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
            if (userSetting != null)
            {
                try
                {
                    if (userSetting.Get(name) != null)
                    {
                        string value = userSetting.Get(name).Value.ValueXml.InnerText;
                        if (typeof(T) == typeof(string) && value.Trim() == string.Empty)
                        {
                            return (T)cv.ConvertFromString(string.Empty);
                        }
                        if (typeof(T) == typeof(double) || typeof(T) == typeof(float))
                        {
                            //for user who using period instead of comma in regional setting
                            value = value.Replace(".", System.Globalization.CultureInfo.InvariantCulture.NumberFormat.CurrencyDecimalSeparator);
                            // Both separators become the invariant one, so "2,5" and "2.5" both
                            // parse as 2.5.
                            value = value.Replace(",", System.Globalization.CultureInfo.InvariantCulture.NumberFormat.CurrencyDecimalSeparator);
                            
                        }
                        return (T)cv.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, value);
                    }
                }
                catch
                {
                }
            }
            // System.Int32 and int are the same type, so this tests four numeric types.
            if (typeof(T) == typeof(System.Int32) || typeof(T) == typeof(int) || typeof(T) == typeof(double) || typeof(T) == typeof(float) || typeof(T) == typeof(long))
            {
                return (T)cv.ConvertFromString("-1");
            }
            if (typeof(T) == typeof(bool))
            {
                return (T)cv.ConvertFromString("false");
            }
            try
            {
                return (T)cv.ConvertFromString(string.Empty);
            }
            catch
            {
                return (T)cv.ConvertFromString("-1");
            }
        }

        /// <summary>
        /// defaultValue is returned only when the collection or key is missing; a present but
        /// unconvertible value still yields the one-argument overload's fallback, such as -1 or
        /// false.
        /// </summary>
        public T GetRegistryValue<T>(string name, T defaultValue)
        {
            if (userSetting != null)
            {
                if (userSetting.Get(name) != null)
                {
                    return GetRegistryValue<T>(name);
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Same as the two-argument setter but on a caller-supplied collection, which the
        /// constructor uses while migrating.
        /// </summary>
        public void SetRegistryValue<T>(SettingElementCollection setting, string name, T value)
        {
            TypeConverter cv = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
            if (setting.Get(name) != null)
            {
                setting.Get(name).Value.ValueXml.InnerText = cv.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture, value);
            }
        }

        /// <summary>
        /// Unlike GetRegistryValue(name), a conversion error on a present value reaches the caller,
        /// blank strings get no special case, and bool has no false fallback. The constructor reads
        /// Version through it, so a missing Version yields an empty string that matches no upgrade
        /// step.
        /// </summary>
        public T GetRegistryValue<T>(SettingElementCollection setting, string name)
        {
            TypeConverter cv = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
            if (setting.Get(name) != null)
            {
                string value = setting.Get(name).Value.ValueXml.InnerText;
                return (T)cv.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, value);
            }
            if (typeof(T) == typeof(System.Int32) || typeof(T) == typeof(int) || typeof(T) == typeof(double) || typeof(T) == typeof(float) || typeof(T) == typeof(long))
            {
                return (T)cv.ConvertFromString("-1");
            }
            try
            {
                return (T)cv.ConvertFromString(string.Empty);
            }
            catch
            {
                return (T)cv.ConvertFromString("-1");
            }
        }

        /// <summary>
        /// Renames the entry in place; nothing happens when oldName is absent.
        /// </summary>
        public void SubstituteNameRegistryKey(SettingElementCollection setting, string oldName, string newName)
        {
            SettingElement a = setting.Get(oldName);
            if (a != null)
            {
                a.Name = newName;
            }
        }
        /// <summary>
        /// Adds the key only when absent, so an existing value survives a rerun. The new entry is
        /// serialized as a string whose value element holds defaultValue, e.g.
        /// &lt;value&gt;1&lt;/value&gt;.
        /// </summary>
        public void AddRegistryKey(SettingElementCollection setting, string name, string defaultValue)
        {
            if (setting.Get(name) == null)
            {
                SettingElement p = new SettingElement(name, System.Configuration.SettingsSerializeAs.String);
                XmlDocument xml = new XmlDocument();
                XmlElement val = xml.CreateElement("value");
                val.InnerText = defaultValue;

                SettingValueElement value = new SettingValueElement();
                value.ValueXml = val;
                p.Value = value;
                setting.Add(p);
            }
        }

        /// <summary>
        /// Shortcut for adding to the shared userSetting collection.
        /// </summary>
        public void AddRegistryKey(string name, string defaultValue)
        {
            AddRegistryKey(userSetting, name, defaultValue);
        }

        /// <summary>
        /// An absent name is a no-op.
        /// </summary>
        public void RemoveRegistryKey(SettingElementCollection setting, string name)
        {
            SettingElement p = setting.Get(name);
            if (p != null)
            {
                setting.Remove(p);
            }
        }
        
        /// <summary>
        /// To Save the changes to Config file
        /// </summary>
        public void SaveRegistryValue()
        {
            // Exceptions are caught and only their message is traced, so callers get no signal
            // that the write failed.
            try
            {
                userConfig.Save();
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

     

        /// <summary>
        /// Creates the instance on first access, which runs the copy, migration and save; later
        /// accesses return that same object.
        /// </summary>
        public static PriroNexConfig Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new PriroNexConfig();
                return _instance;
            }
        }

        /// <summary>
        /// Reads every node of the file to the end with external resolution disabled; any
        /// exception, such as malformed XML or an unreadable file, makes it return false.
        /// </summary>
        private bool XMLValidator(string fileName)
        {
            bool returnVal = true;
            XmlValidatingReader xmlval = null;
            try
            {
                XmlTextReader textReader = new XmlTextReader(fileName);
                textReader.XmlResolver = null;
                xmlval = new XmlValidatingReader(textReader);
                xmlval.XmlResolver = null;
                // The loop body is empty because each Read call itself advances and checks one
                // node.
                do
                {
                } while (xmlval.Read());
                xmlval.Close();
            }
            catch
            {
                xmlval.Close();
                returnVal = false;
            }
            return returnVal;
        }
    }
}
