using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
//Class References
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using System.Drawing.Drawing2D;
using PicasaDownloader;

namespace Swiss
{
    /// <summary>
    /// Applicaion configuration file parser <para>This Ini file handler allows for user, public, and transient mode.</para>
    /// </summary>
    /// <remarks>
    /// IF TRANSIENT MODE: Class is an ICollection object and can thus be enumerated for all values
    /// </remarks>
    internal class IniFile : CollectionBase, IDisposable
    {
        /// <summary>
        /// The encoding writes no byte order mark, so saved files begin directly with the first
        /// section header. The same encoding is used for both reading and writing.
        /// </summary>
        public static Encoding IniFileEncoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

        private static bool fPublicInstall = false;

        private bool fDirty;
        private static string publicSid = @"S-1-5-18";

        static IniFile()
        {
            // The static constructor runs before any instance exists. PublicInstall is computed
            // once here and can never change afterwards, because its setter is private and only
            // this constructor calls it.
            CommentPadding = 72;
            // AppBuildSuffix must be false while PublicInstall is detected. AppTitle feeds
            // AppData, so a version suffix would move every settings folder whenever the version
            // changes.
            AppBuildSuffix = false; //don't allow subtle changes to change everyone's config!
            //Pre-load public install read
            PublicInstall = _GetPublicInstall(); //static only set here
        }

        private PropertyTable fBag = new PropertyTable();

        public IniFile()
        {
            IgnoreComment = false;
            Transient = false;
            AutoUpdate = true;
            AutoWrite = false;
            RawSections = new List<string>(); //20200223 added

            fBag.SetValue += new PropertySpecEventHandler(_Bag_SetValue);
        }

        public IniFile(IniFileType type) : this() //default instance - default is user mode type
        {
            Transient = (type == IniFileType.Transient);
        }

        /// <summary>
        /// Instantiate and Initialize using Default User Mode
        /// </summary>
        /// <param name="IniFileName">The name of the file to load or create.</param>
        public IniFile(String IniFileName) : this() //using user mode default
        {
            LoadFromFile(IniFileName);
        }

        /// <summary>
        /// Get the AppData Directory (Creates if not available)
        /// </summary>
        public static String AppData
        {
            get
            {
                // A public install keeps data under the common application data folder. Otherwise
                // it goes to the roaming per-user folder. Either way the folder is created on
                // first access.
                string AppData = Environment.GetFolderPath(PublicInstall ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.ApplicationData);

                string Folder = Path.Combine(AppData, IniFile.AppTitle); //use same directory as ini file

                //check exists
                if (!Directory.Exists(Folder)) Directory.CreateDirectory(Folder);
                return Folder;
            }
        }

        /// <summary>
        /// Get the AppData Local Directory (Creates if not available)
        /// </summary>
        public static String AppLocalData
        {
            get
            {
                string AppLocalData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), IniFile.AppTitle);

                //check exists
                if (!Directory.Exists(AppLocalData)) Directory.CreateDirectory(AppLocalData);
                return AppLocalData;
            }
        }

        /// <summary>
        /// Get the execution directory (Always exists)
        /// </summary>
        public static String AppDir
        {
            get
            {
                return Path.GetDirectoryName(Application.ExecutablePath);
            }
        }

        /// <summary>
        /// Returns active running application filename
        /// </summary>
        public static String AppExe
        {
            get
            {
                // Removing ".vshost" makes the debugger host process report the real executable
                // name, so File.Exists and the version lookup find it.
                return Path.GetFileName(Application.ExecutablePath).Replace(".vshost", "");
            }
        }

        /// <summary>
        /// Get the Documents and Settings Directory (Creates if not available))
        /// </summary>
        public static String AppDoc
        {
            get
            {
                string AppDoc = Path.Combine(Environment.GetFolderPath(PublicInstall ? Environment.SpecialFolder.CommonDocuments : Environment.SpecialFolder.MyDocuments), IniFile.AppTitle);

                //check exists
                if (!Directory.Exists(AppDoc)) Directory.CreateDirectory(AppDoc);
                return AppDoc;
            }
        }

        /// <summary>
        /// Get the Shared (All Users) Documents Directory (Creates if not available)
        /// </summary>
        public static String AppCommonDoc //20200404 added
        {
            get
            {
                string AppCommonDoc = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), IniFile.AppTitle);

                //check exists
                if (!Directory.Exists(AppCommonDoc)) Directory.CreateDirectory(AppCommonDoc);
                return AppCommonDoc;
            }
        }
        /// <summary>
        /// Get the User Documents Directory (Creates if not available)
        /// NOT recommended for Public Install Users!
        /// </summary>
        public static String AppUserDoc //20200404 added
        {
            get
            {
                string AppUserDoc = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), IniFile.AppTitle);

                //check exists
                if (!Directory.Exists(AppUserDoc)) Directory.CreateDirectory(AppUserDoc);
                return AppUserDoc;
            }
        }

        /// <summary>
        /// Get the Shared Application Data Directory (Creates if not available)
        /// <para>NOT recommended for User specific data - see AppUserData</para>
        /// </summary>
        public static String AppCommonData
        {
            get
            {
                string AppCommonData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), IniFile.AppTitle);

                //check exists
                if (!Directory.Exists(AppCommonData)) Directory.CreateDirectory(AppCommonData);
                return AppCommonData;
            }
        }

        /// <summary>
        /// Get the User Application Data Directory (Creates if not available)
        /// NOT recommended for shared Public Install Users!
        /// </summary>
        public static String AppUserData
        {
            get
            {
                string AppUserData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), IniFile.AppTitle);

                //check exists
                if (!Directory.Exists(AppUserData)) Directory.CreateDirectory(AppUserData);
                return AppUserData;
            }
        }

        /// <summary>
        /// The application configuration filename
        /// </summary>
        public static String AppIni
        {
            get
            {
                return $"{IniFile.AppTitle}.ini";
            }
        }

        /// <summary>
        /// The application registry key
        /// </summary>
        public static String AppRegKey
        {
            get
            {
                // The registry path includes the company name only when one is set. For example,
                // it gives SOFTWARE\Company\Title or SOFTWARE\Title.
                if (String.IsNullOrEmpty(Application.CompanyName)) return @"SOFTWARE\" + IniFile.AppTitle;
                else return @"SOFTWARE\" + Application.CompanyName + @"\" + IniFile.AppTitle;
            }
        }

        /// <summary>
        /// The application name, as you would expect, should NOT be blank
        /// </summary>
        /// <remarks>
        /// Sorta funky fallback if ProductName is not available - you should define ProductName
        /// </remarks>
        public static String AppTitle
        {
            get
            {
                string s = String.Empty;
                if (String.IsNullOrEmpty(Application.ProductName))
                {
                    // The fallback title is the last folder of the executable's directory, not the
                    // executable name. ChangeExtension with "" leaves a trailing dot.
                    string[] AppParts = AppDir.Split(Path.DirectorySeparatorChar);
                    s = Path.ChangeExtension(AppParts[AppParts.Length - 1], "");

                }
                else s = Application.ProductName;

                return AppBuildSuffix ? $"{s} {AppVersion}" : s;
            }
        }
        /// <summary>
        /// Only use build version numbers suffix for debug or test... (No better way to indicate the version of my app.config file == for auto-launch etc)
        /// </summary>
        public static bool AppBuildSuffix { get; set; }

        /// <summary>
        /// The application version, exact build identifier with string prefix and spaced
        /// </summary>
        public static String AppVersion
        {
            get
            {
                String s = Application.ProductVersion;
                int p = s.LastIndexOf('.');
                s = s.Remove(p, 1);
                s = s.Insert(p, " Build ");
                return $"v{s}";
            }
        }

        /// <summary>
        /// Determines padding to align comments on long lines. 
        /// <para>Line end comments begin at this location.</para>
        /// </summary>
        public static int CommentPadding { get; set; }

        /// <summary>
        /// Automatically save data to disk after every property update via Bag.
        /// </summary>
        public bool AutoUpdate { get; set; }

        /// <summary>
        /// Automatically save data to disk after every read/write.
        /// </summary>
        public bool AutoWrite { get; set; }

        /// <summary>
        /// Gets the Bag, for use in databining with Visual Studios PropertyGrid Control 
        /// </summary>
        public PropertyTable Bag
        {
            get
            {
                // The property bag is rebuilt from the collection every time it is read. Each line
                // becomes a string property named by its key, with the section as category and the
                // comment as description.
                fBag.Properties.Clear();

                foreach (IniFileLine iniFileValue in this)
                {
                    int index = fBag.Properties.Add(new PropertySpec(iniFileValue.Key, typeof(string), iniFileValue.Section, iniFileValue.Comment));
                    fBag[fBag.Properties[index].Key] = iniFileValue.Value;
                }

                return fBag;
            }
            set
            {
                fBag = value;
            }
        }


        /// <summary>
        /// Is the data in memory different than from the disk file.
        /// Updated on any write and file load and save. 
        /// Should be set FALSE after a file load
        /// </summary>
        public bool Dirty
        {
            get { return fDirty; }
            set { fDirty = value; }
        }

        /// <summary>
        /// Current ini file on disk. Can be changed and activated with SaveToFile
        /// <para>Path to filename, can be an internal app name only. Defaults to User Settings directory; or [Program] Data Settings if Public Install</para>
        /// </summary>
        public String FileName { get; private set; }


        /// <summary>
        /// Another file handler skill flag.
        /// <para>Gets and sets whether or not we check for and parse comments on input</para>
        /// </summary>
        public bool IgnoreComment { get; set; }


        /// <summary>
        /// Returns true if IniFile was launched by a Public Install
        /// </summary>
        public static bool PublicInstall
        {
            get { return fPublicInstall; }
            private set { fPublicInstall = value; }
        }

        /// <summary>
        /// A list of Sections in the ini file that that are raw only.
        /// </summary>
        public List<String> RawSections { get; set; }

        /// <summary>
        /// Gets or Sets the raw text of the ini file
        /// </summary>
        /// <remarks>
        /// Currently <c>Text</c> supports upper or lower case section names in the setter, and the ini data after the <c>=</c> char in the getter
        /// This is a great function for setting certain overriding or not-to-be overriden settings as a string.
        /// </remarks>
        [IsTested]
        public String Text
        {
            [IsTested]
            get
            {
                return _GetText();
            }
            [IsTested]
            set
            {
                _SetText(value);
            }
        }

        /// <summary>
        /// For Transient mode reading and writing
        /// </summary>
        ///<remarks>Transient files are memory only</remarks>

        public bool Transient { get; set; }

        /// <summary>
        /// Returns copy of line at index pos.
        /// </summary>
        /// <param name="index">
        /// The zero based index of the line.
        /// </param>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// If the zero based index passed is equal to or greater than the collection count
        /// </exception>
        /// <returns>
        /// A working copy of values at the specified index ( Section, Key, and Value strings )
        /// </returns>
        [IsTested]
        private IniFileLine this[int index]
        {
            get
            {
                return (IniFileLine)List[index];
            }

            set
            {
                fDirty = true;
                List[index] = value;
            }
        }


        /// <summary>
        /// Adjust conditionally replacing tags with Application Equivalents:
        /// <para case="list"><list type="bullet">
        ///     <item>
        ///         <c>[appname]</c> replaced with <see cref="AppTitle"/> 
        ///     </item>
        /// </list></para>
        /// </summary>
        /// <param name="caption"> The caption to process</param>
        public static void AdjustCaption(ref String caption)
        {
            if (caption.Contains("[appname]")) caption = caption.Replace("[appname]", AppTitle);
        }


        /// <summary>
        /// Adjust conditionally replacing tags with Application Equivalents:
        /// <para case="list"><list type="bullet">
        ///     <item>
        ///         <c>[appname]</c> replaced with <see cref="AppTitle"/> 
        ///     </item>
        /// </list></para>
        /// </summary>
        /// <param name="caption"> The caption to process</param>
        /// <returns>The adjusted string</returns>
        public static String AdjustCaption(String caption)
        {
            if (caption.Contains("[appname]")) return caption.Replace("[appname]", AppTitle);

            return caption;
        }

        /// <summary>
        /// Deletes all data (Sections, Comments, and Key Values) from the iniFile collection.
        /// </summary>
        [IsTested]
        public void Clear()
        {
            base.Clear();
            fDirty = true;
        }

        /// <summary>
        /// Deletes the specified key from the specified section
        /// </summary>
        /// <param name="aSection">Section to find member key in file</param>
        /// <param name="aKey">Member key to erase</param>
        [IsTested]
        public void DeleteKey(String aSection, String aKey)
        {
            // Only the first matching line is removed. The loop returns straight away, because
            // removing during foreach would invalidate the enumerator.
            foreach (IniFileLine ifl in this)
                if (ifl.Section.Equals(aSection, StringComparison.OrdinalIgnoreCase) && ifl.Key.Equals(aKey, StringComparison.OrdinalIgnoreCase))
                {
                    Remove(ifl);
                    return;
                }
        }

        /// <summary>
        /// Clear collection, close file, and release resources
        /// </summary>
        public void Dispose()
        {
            if (Dirty && !Transient) Debug.WriteLine("Warning: IniFile modified but not saved!");
            // Dispose empties the collection through Text and does not save. Unsaved changes in a
            // non-transient file are only reported to the debug output.
            Text = ""; //clear all data
        }

        /// <summary>
        /// Erases all data from a section including: Section name, Comments, and Key Values
        /// </summary>
        /// <param name="aSection">
        /// The section to erase
        /// </param>
        [IsTested]
        public void EraseSection(String aSection)
        {
            // The loop runs backwards so RemoveAt does not shift the indexes still to be visited.
            for (int i = Count - 1; i >= 0; i--)
            {
                if (this[i].Section.Equals(aSection, StringComparison.OrdinalIgnoreCase))
                {
                    RemoveAt(i);
                }
            }
        }

        void IDisposable.Dispose()
        {
            this.Dispose();
        }

        /// <summary>
        /// Read a config file from disk into the iniFile class.
        /// </summary>
        /// <param name="aFileName">The file name to open.</param>
        /// <remarks>
        /// LoadFromFile must be called before reading or writing any data.
        /// </remarks>
        [IsTested]
        public void LoadFromFile(String aFileName)
        {
            _SetFileName(aFileName);

            //Create AppData if it doesn't exist
            if (!Directory.Exists(Path.GetDirectoryName(FileName))) Directory.CreateDirectory(Path.GetDirectoryName(FileName));

            // A missing file is created empty so the reader below always has something to open. A
            // first load therefore leaves an empty file on disk.
            if (!File.Exists(FileName))
            {
                FileStream aStream = File.Create(FileName);
                aStream.Close();
            }

            using (StreamReader aReader = new StreamReader(FileName, IniFileEncoding))
            {
                Text = aReader.ReadToEnd();
            }

            // Loading goes through Text, which adds lines and so sets Dirty. It is reset here so a
            // freshly loaded file counts as saved.
            fDirty = false;
        }

        /// <summary>
        /// Generalized Reader\parser (always supported *Bool* *Str* *Int* *Double* *DateTime* *Color* *UInt_Arrays*). 
        /// </summary> 
        /// <typeparam name="T">The default value type and return type</typeparam>
        /// <param name="aSection">The section in the file to find the keyvalue pair with given key.</param>
        /// <param name="aKey">The key of the key value pair to snag</param>
        /// <param name="aDefaultValue">The default value used if the specified key does not exist</param>
        /// <returns>The value from the key value pair with the Key that was passed (may be default value)</returns>
        /// <remarks>Returns Default value of T if the type is not supported.</remarks>
        public T Read<T>(String aSection, String aKey, T aDefaultValue)
        {
            Type TType = typeof(T); //used for switch value
            string sTypeName = TType.Name;

            switch (sTypeName)
            {
                case "Double":
                    return (T)(Object)ReadDouble(aSection, aKey, (Double)(Object)aDefaultValue);
                case "String":
                    return (T)(Object)ReadString(aSection, aKey, (String)(Object)aDefaultValue);
                case "Boolean":
                    return (T)(Object)ReadBool(aSection, aKey, (Boolean)(Object)aDefaultValue);

                //Following types tryparse and calls this routine. Saves Lines, but uglier.
                case "Byte":
                case "Int16":
                case "UInt16":
                case "Int32":
                case "UInt32":
                case "Int64":
                case "UInt64":
                    // Integer types are parsed with the type's own TryParse(string, out) through
                    // reflection. A malformed or out-of-range value returns the default, as the
                    // other readers do.
                    object[] parseArgs = { ReadString(aSection, aKey, aDefaultValue.ToString()), null };
                    return (bool)TType.GetMethod("TryParse", new[] { typeof(String), TType.MakeByRefType() }).Invoke(null, parseArgs) ? (T)parseArgs[1] : aDefaultValue;

                //Set Date, time, or datetime specific
                case "DateTime":
                    DateTime aDateTimeDefaultValue = (DateTime)(object)aDefaultValue;
                    // The DateTime kind is chosen from the default value. No time part (midnight)
                    // means date; a day of zero (1 January of year 1) means time; anything else
                    // means date-time. Midnight on 1 January of year 1 counts as a date.
                    if (aDateTimeDefaultValue.Date.Ticks == aDateTimeDefaultValue.Ticks)     //if it is Date...
                        return (T)(Object)ReadDate(aSection, aKey, aDateTimeDefaultValue);
                    else if (aDateTimeDefaultValue.Date.Ticks == 0)       //if it is Time...
                        return (T)(Object)ReadTime(aSection, aKey, aDateTimeDefaultValue);
                    else                                              //if it is DateTime
                        return (T)(Object)ReadDateTime(aSection, aKey, aDateTimeDefaultValue);

                case "Color":
                    // Color is stored by its Name, such as "Red", which Color.FromName turns back
                    // into the named colour.
                    return (T)(Object)Color.FromName(ReadString(aSection, aKey, ((Color)(Object)aDefaultValue).Name));

                case "Byte[]":
                    Byte[] byteArray = (Byte[])(Object)aDefaultValue;
                    ReadStruct(aSection, aKey, ref byteArray);
                    return (T)(Object)byteArray;

                case "UInt16[]":
                    UInt16[] UInt16Array = (UInt16[])(Object)aDefaultValue;
                    ReadStruct(aSection, aKey, ref UInt16Array);
                    return (T)(Object)UInt16Array;

                case "UInt32[]":
                    UInt32[] UInt32Array = (UInt32[])(Object)aDefaultValue;
                    ReadStruct(aSection, aKey, ref UInt32Array);
                    return (T)(Object)UInt32Array;

                default:
                    Debug.WriteLine($"Unsupported Type '{TType.Name}' for 'Read<T>'");
                    return aDefaultValue;
            }

        }

        /// <summary>
        /// Reads a boolean value from the ini collection.
        /// </summary>
        /// <param name="aSection">The section in the file to look for keyvalue pair with key.</param>
        /// <param name="aKey">A case-insensitive keyname of a value pair in the section</param>
        /// <param name="aDefaultValue">The default value, used if section or key does not exist. Sets if AutoWrite Enabled.</param>
        /// <returns>The boolean value from the ini file, or the default value; if the value is not found or in an unknown format.</returns>
        [IsTested]
        public bool ReadBool(string aSection, string aKey, bool aDefaultValue)
        {
            // The text is first tried as "True"/"False", then as an integer where any non-zero
            // value is true. Note that WriteBool stores 1 or 0, so files written by this class
            // always take the integer path.
            if (ValueExists(aSection, aKey))
            {
                //try to parse as bool
                bool aBool = aDefaultValue;
                if (Boolean.TryParse(ReadString(aSection, aKey, aDefaultValue.ToString()), out aBool)) return aBool;

                //try to parse as int
                int aInt = aDefaultValue ? 1 : 0;
                if (Int32.TryParse(ReadString(aSection, aKey, aDefaultValue.ToString()), out aInt))
                {
                    // An integer form is rewritten as 1 or 0 when AutoWrite is on. A
                    // "True"/"False" form is returned without being rewritten.
                    if (AutoWrite) WriteBool(aSection, aKey, aInt != 0);
                    return (aInt != 0);
                }
            }

            if (AutoWrite) WriteBool(aSection, aKey, aDefaultValue);
            return aDefaultValue; //returns if int.tryparse fails.
        }

        /// <summary>
        /// Reads an byte value from the ini collection.
        /// </summary>
        /// <param name="aSection">The section in the file to look for keyvalue pair with key.</param>
        /// <param name="aKey">A case-insensitive keyname of a value pair in the section</param>
        /// <param name="aDefaultValue">The default value, used if section or key does not exist. Sets if AutoWrite Enabled.</param>
        /// <returns>The byte value of the key value pair, or the default value; if the value is not found or in an unknown format.</returns>
        [IsTested]
        public byte ReadByte(string aSection, string aKey, byte aDefaultValue)
        {
            int aInt; //is always 32 bits
            // The value is parsed as Int32 and then range-checked. For example, "300" returns the
            // default instead of overflowing, and nothing is written back in that case.
            if (!ValueExists(aSection, aKey) || !Int32.TryParse(ReadString(aSection, aKey, aDefaultValue.ToString()), out aInt))
            {
                //We always want at least to default value populated
                if (AutoWrite) WriteByte(aSection, aKey, aDefaultValue);
                return aDefaultValue;
            }
            //opted to return default if out of bounds!
            return (aInt >= byte.MinValue && aInt <= Byte.MaxValue) ? (byte)aInt : aDefaultValue;
        }

        /// <summary>
        /// Returns a Checksum of a valid Checksum-Key hexstring 
        /// <para>Use this to control the validity of subcomponent data</para> 
        /// </summary>
        /// <param name="aSection"></param>
        /// <param name="aKey"></param>
        /// <returns>a 0x00-0xff checksum of the stored hex string.</returns>
        public byte ReadChecksum(String aSection, String aKey)
        {
            return CalcCheckSum(ReadString(aSection, aKey, ""));
        }

        /// <summary>
        /// Reads comment string from a key value pair (Format: <c>Key=Value ;Comment Value</c>.
        /// </summary>
        /// <param name="aSection">The section in the file to look for keyvalue pair with comment.</param>
        /// <param name="aKey">A case-insensitive keyname of a value pair in the section where the comment resides</param>
        /// <returns>A comment string containing any previously existing comment or empty string.</returns>
        [IsTested]
        public String ReadComment(String aSection, String aKey)
        {
            foreach (IniFileLine ifl in this)
                if (ifl.Section.Equals(aSection, StringComparison.OrdinalIgnoreCase) && ifl.Key.Equals(aKey, StringComparison.OrdinalIgnoreCase))
                    return ifl.Comment.Replace(@"\r", "\r").Replace(@"\n", "\n").Replace(@"\t", "\t");
            return "";
        }

        /// <summary>
        /// Reads a Date value from the ini collection.
        /// <para>Reads and interprets a date value from the INI file.</para>
        /// </summary>
        /// <param name="aSection">The section in the file to look for keyvalue pair with key.</param>
        /// <param name="aKey">A case-insensitive keyname of a value pair in the section</param>
        /// <param name="aDefaultValue">The default value, used if section or key does not exist. Sets if AutoWrite Enabled.</param>
        /// <returns>The Date value from the ini file, or the default value; if the value is not found or in an unknown format.</returns>
        [IsTested]
        public DateTime ReadDate(string aSection, string aKey, DateTime aDefaultValue)
        {

            String s = ReadString(aSection, aKey, aDefaultValue.ToString());

            DateTime aDate = new DateTime(); //default initialization zero ticks
            if (!ValueExists(aSection, aKey) || !DateTime.TryParse(s, out aDate))
            {
                if (AutoWrite) WriteDate(aSection, aKey, aDefaultValue);
                return aDefaultValue.Date;
            }
            return aDate.Date;
        }

        /// <summary>
        /// Reads a DateTime value from the ini collection.
        /// </summary>
        /// <param name="aSection">The section in the file to look for keyvalue pair with key.</param>
        /// <param name="aKey">A case-insensitive keyname of a value pair in the section</param>
        /// <param name="aDefaultValue">The default value, used if section or key does not exist. Sets if AutoWrite Enabled.</param>
        /// <returns>The DateTime value from the ini file, or the default value; if the value is not found or in an unknown format.</returns>
        [IsTested]
        public DateTime ReadDateTime(string aSection, string aKey, DateTime aDefaultValue)
        {
            String s = ReadString(aSection, aKey, aDefaultValue.ToString());
            DateTime aDateTime = new DateTime(); //default initialization zero ticks
            
            if (!ValueExists(aSection, aKey) || !DateTime.TryParse(s, out aDateTime))
            {
                if (AutoWrite) WriteDateTime(aSection, aKey, aDefaultValue);
                return aDefaultValue;
            }
            return aDateTime;

        }

        /// <summary>
        /// Reads a dictionary value from the ini collection. (Dictionary must be populated with custom keys for each entry.) Reader matches WriteDictionary.
        /// </summary>
        /// <typeparam name="T">Type for key element</typeparam>
        /// <typeparam name="U">Type for object element</typeparam>
        /// <param name="aSection">The section key in the file to look for prefixed dictionary of key-values.</param>
        /// <param name="aKey">A case-insensitive keyname of the dictionary in the section</param>
        /// <returns>A complete dictionary of the passed type.</returns>
        public Dictionary<T, U> ReadDictionary<T, U>(String aSection, String aKey)
        {

            Dictionary<T, U> aDictionary = new Dictionary<T, U>();

            int count = ReadInteger(aSection, $"{aKey}.Count", 0);
            // Entries are read with keys numbered from 1 with three digits, for example
            // Tags_001.Key and Tags_001.Value, up to the stored Count. This matches
            // WriteDictionary.
            for (int i = 1; i <= count; i++)
                aDictionary.Add(Read<T>(aSection, $"{aKey}_{i.ToString("000")}.Key", default(T)), Read<U>(aSection, $"{aKey}_{i.ToString("000")}.Value", default(U)));

            return aDictionary;
        }
        /// <summary>
        /// Reads a dictionary value from the ini collection. (Dictionary must be populated with custom keys for each entry.)
        /// </summary>
        /// <typeparam name="T">Type for key element</typeparam>
        /// <typeparam name="U">Type for object element</typeparam>
        /// <param name="aSection">The section key in the file to look for prefixed dictionary of key-values.</param>
        /// <param name="aKey">A case-insensitive keyname of the dictionary in the section</param>
        /// <param name="aParse">A lamda expression for the object parse statement</param>
        /// <returns>A complete dictionary of the passed type.</returns>
        public Dictionary<T, U> ReadDictionary<T, U>(String aSection, String aKey, Func<String, U> aParse)
        {
            Dictionary<T, U> aDictionary = new Dictionary<T, U>();

            int count = ReadInteger(aSection, $"{aKey}.Count", 0);
            for (int i = 1; i <= count; i++)
                aDictionary.Add(Read<T>(aSection, $"{aKey}_{i.ToString("000")}.Key", default(T)),
                                aParse(ReadString(aSection, $"{aKey}_{i.ToString("000")}.Value", default(U)?.ToString())));
            return aDictionary;
        }


        /// <summary>
        /// Reads a Double value from the ini collection.
        /// <para>Attempts to parse both thousand and decimal separators.</para>
        /// </summary>
        /// <param name="aSection">The section in the file to look for keyvalue pair with key.</param>
        /// <param name="aKey">A case-insensitive keyname of a value pair in the section</param>
        /// <param name="aDefaultValue">The default value, used if section or key does not exist. Sets if AutoWrite Enabled.</param>
        /// <returns>The Double value from the ini file, or the default value; if the value is not found or in an unknown format.</returns>
        [IsTested]
        public Double ReadDouble(string aSection, string aKey, Double aDefaultValue)
        {
            Double aDouble;
            if (!ValueExists(aSection, aKey) || !FixTryParse(ReadString(aSection, aKey, aDefaultValue.ToString()), out aDouble))
            {
                if (AutoWrite) WriteDouble(aSection, aKey, aDefaultValue);
                aDouble = aDefaultValue;
            }
            return aDouble;
        }

        /// <summary>
        /// Reads a value from the ini collection which has been encrypted by the iniFile method <seealso cref="IniFile.WriteEncryptedString(string, string, string, SaltAndKeys, string)"/>
        /// </summary>
        /// <param name="aSection">The section in the file to look for keyvalue pair with key.</param>
        /// <param name="aKey">A case-insensitive keyname of a value pair in the section </param>
        /// <param name="aDefault">The value returned if the key does not exist</param>
        /// <param name="aSaltAndKeys">The decryption key, Keys and Salt must equal that used for encryption</param>
        /// <returns>The keyvalue pair in the section that corresponds with passed key (returns aDefault if key not found)</returns>
        /// <seealso cref="IniFile.WriteEncryptedString(string, string, string, SaltAndKeys, string)"/>
        public string ReadEncryptedString(string aSection, string aKey, string aDefault, SaltAndKeys aSaltAndKeys)
        {
            if (ValueExists(aSection, aKey))
                using (EncryptIt aEncryption = new EncryptIt(aSaltAndKeys))
                    return aEncryption.Decrypt(ReadString(aSection, aKey, ""));
            else
                return aDefault;
        }

        /// <summary>
        /// Reads an enumeration value from the ini collection.
        /// </summary>
        /// <param name="aSection">The section in the file to look for keyvalue pair with key.</param>
        /// <param name="aKey">A case-insensitive keyname of a value pair in the section</param>
        /// <param name="aDefaultValue">The default value, used if section or key does not exist. Sets if AutoWrite Enabled.</param>
        /// <typeparam name="T">Type of underlying enum value</typeparam>
        /// <returns>The enumeration value from the ini file, or the default value of T if the value does not match a name.</returns>
        [IsTested]
        public T ReadEnum<T>(string aSection, string aKey, Enum aDefaultValue)
        {

            T aResult = default(T);
            string sValue = aDefaultValue.ToString();
            // With AutoWrite on, a missing key is written as the default name. The match below is
            // against enum names, so text that is not a name, such as a number, returns default(T)
            // rather than aDefaultValue.
            if (ValueExists(aSection, aKey)) sValue = ReadString(aSection, aKey, sValue);
            else if (AutoWrite) this.WriteEnum<T>(aSection, aKey, aDefaultValue);
            foreach (string aValue in Enum.GetNames((typeof(T))))
            {
                // An exact, case-sensitive comparison with each name's ToString. Flag combinations
                // such as "A, B" never match.
                if (((T)Enum.Parse(typeof(T), aValue)).ToString().Equals(sValue)) aResult = (T)Enum.Parse(typeof(T), aValue);
            }
            return aResult;
        }

        /// <summary>
        /// Reads an integer value from the ini collection
        /// </summary>
        /// <param name="aSection">The section in the file to look for keyvalue pair with key.</param>
        /// <param name="aKey">A case-insensitive keyname of a value pair in the section</param>
        /// <param name="aDefaultValue">The default value, used if section or key does not exist. Sets if AutoWrite Enabled.</param>
        /// <returns>The integer value from the ini file, or the default value; if the value is not found or in an unknown format.</returns>
        [IsTested]
        public int ReadInteger(string aSection, string aKey, int aDefaultValue)
        {
            int aInt;
            if (!ValueExists(aSection, aKey) || !int.TryParse(ReadString(aSection, aKey, aDefaultValue.ToString()), out aInt))
            {
                if (AutoWrite) WriteInteger(aSection, aKey, aDefaultValue);
                return aDefaultValue;
            }
            return aInt;
        }

        /// <summary>
        /// Reads an integer value from the ini collection
        /// </summary>
        /// <param name="aSection">The section in the file to look for keyvalue pair with key.</param>
        /// <param name="aKey">A case-insensitive keyname of a value pair in the section</param>
        /// <param name="aDefaultValue">The default value, used if section or key does not exist. Sets if AutoWrite Enabled.</param>
        /// <returns>The integer value from the ini file, or the default value; if the value is not found or in an unknown format.</returns>
        [IsTested]
        public long ReadInteger(string aSection, string aKey, long aDefaultValue)
        {
            long aLong;
            if (!ValueExists(aSection, aKey) || !long.TryParse(ReadString(aSection, aKey, aDefaultValue.ToString()), out aLong))
            {

                if (AutoWrite) WriteInteger(aSection, aKey, aDefaultValue);
                return aDefaultValue;
            }
            return aLong;
        }

        /// <summary>
        /// Reads a List of delimited values from a line in the ini collection
        /// </summary>
        /// <param name="aSection">The section in the file to look for keyvalue pair with key.</param>
        /// <param name="aKey">A case-insensitive keyname of a value pair in the section</param>
        /// <param name="aDelimiter">The delimiter used to deliniate the values in the single keyvalue pair line ( include a space before the delimiter)</param>
        /// <returns>A List of values from the ini file, or an empty list if the Key value pair does not exist in the specified section.</returns>
        public List<string> ReadList(string aSection, string aKey, char aDelimiter)
        {
            List<string> aList = new List<string>();
            string sValue = ReadString(aSection, aKey, string.Empty);
            // Splitting is on the delimiter alone. WriteList's added space is removed by Trim, and
            // empty items are dropped, so an empty stored string gives an empty list.
            foreach (string s in sValue.Split(aDelimiter))
            {
                if (!String.IsNullOrWhiteSpace(s)) aList.Add(s.Trim());
            }

            return aList;
        }

        /// <summary>
        /// Generalized Object Reader Shortcut for switch( ((Object)aValue).GetType() )
        /// </summary>
        /// <param name="aSection">The section key in the file to look for prefixed dictionary of key-values.</param>
        /// <param name="aKey">A case-insensitive keyname of the dictionary in the section</param>
        /// <param name="aDefaultValue">A default Object with the type attribute to parse.</param>
        /// <returns></returns>
        /// <remarks>This overload allows for runtime checking of the type and calling the appropriate methods.</remarks>
        public Object ReadObject(String aSection, String aKey, Object aDefaultValue)
        {
            Type TType = aDefaultValue.GetType(); //used for switch value
            String sTypeName = TType.Name;


            switch (sTypeName)
            {
                case "Double": return ReadDouble(aSection, aKey, (Double)aDefaultValue);

                case "String": return ReadString(aSection, aKey, (String)aDefaultValue);

                case "Boolean": return ReadBool(aSection, aKey, (Boolean)aDefaultValue);

                case "Byte": return Read<Byte>(aSection, aKey, (Byte)aDefaultValue);
                case "Int16": return Read<Int16>(aSection, aKey, (Int16)aDefaultValue);
                case "UInt16": return Read<UInt16>(aSection, aKey, (UInt16)aDefaultValue);
                case "Int32": return Read<Int32>(aSection, aKey, (Int32)aDefaultValue);
                case "UInt32": return Read<UInt32>(aSection, aKey, (UInt32)aDefaultValue);
                case "Int64": return Read<Int64>(aSection, aKey, (Int64)aDefaultValue);
                case "UInt64": return Read<UInt64>(aSection, aKey, (UInt64)aDefaultValue);

                //Set Date, time, or datetime specific
                case "DateTime":
                    DateTime aDateTimeDefaultObject = (DateTime)aDefaultValue;
                    if (aDateTimeDefaultObject.Date.Ticks == aDateTimeDefaultObject.Ticks)     //if it is Date..
                        return ReadDate(aSection, aKey, aDateTimeDefaultObject);
                    else if (aDateTimeDefaultObject.Date.Ticks == 0)       //if it is Time...
                        return ReadTime(aSection, aKey, aDateTimeDefaultObject);
                    else                                              //if it is DateTime
                        return ReadDateTime(aSection, aKey, aDateTimeDefaultObject);

                case "Byte[]":

                    Byte[] byteArray = (Byte[])aDefaultValue;
                    ReadStruct(aSection, aKey, ref byteArray);
                    return byteArray;

                case "UInt16[]":
                    UInt16[] UInt16Array = (UInt16[])aDefaultValue;
                    ReadStruct(aSection, aKey, ref UInt16Array);
                    return UInt16Array;

                case "UInt32[]":
                    UInt32[] UInt32Array = (UInt32[])aDefaultValue;
                    ReadStruct(aSection, aKey, ref UInt32Array);
                    return UInt32Array;

                default:
                    Debug.WriteLine($"Unsupported Type '{TType.Name}' for 'Read<T>'");
                    return aDefaultValue;
            }
        }

        /// <summary>
        /// Reads an entire section of key values from the ini collection.
        /// </summary>
        /// <param name="aSection">The section in the file to get copy of all contained keys and their values.</param>
        /// <returns>A dictionary of key value pairs in the requested section. Includes every key:value pair except the comments</returns>
        [IsTested]
        public Dictionary<string, string> ReadSection(String aSection)
        {
            Dictionary<string, string> aDict = new Dictionary<string, string>();
            foreach (IniFileLine ifl in this)
            {
                // These three readers compare the section with exact case, unlike the ignore-case
                // lookups elsewhere. ReadSection also throws when a section holds the same key
                // twice.
                if (ifl.Section.Equals(aSection) && ifl.Key.Trim().Length != 0)
                    aDict.Add(ifl.Key, ifl.Value);
            }
            return aDict;

        }

        /// <summary>
        /// Reads the keynames of all the key value pairs under a given section
        /// </summary>
        /// <param name="aSection">The section to get a copy of all contained KeyValue pairs</param>
        /// <returns>A string collection of all the keys under the requested section. </returns>
        [IsTested]
        public StringCollection ReadSectionKeys(String aSection)
        {
            StringCollection aCollection = new StringCollection();

            foreach (IniFileLine ifl in this)
            {
                if (ifl.Section.Equals(aSection) && ifl.Key.Trim().Length != 0) aCollection.Add(ifl.Key);
            }
            return aCollection;
        }

        /// <summary>
        /// Reads a list of sections which meet criteria (always succeeds and all have keys)
        /// </summary>
        /// <returns> A string collection of all the section names that have any keys in them in the file.</returns>
        [IsTested]
        public StringCollection ReadSections()
        {
            StringCollection aCollection = new StringCollection();

            foreach (IniFileLine ifl in this)
            {
                // Sections that only hold comment lines are listed as well, and so is the empty
                // section name used for leading comments.
                if (!aCollection.Contains(ifl.Section))
                    aCollection.Add(ifl.Section);
            }
            return aCollection;
        }

        /// <summary>
        /// Get a list of every value used in a given section
        /// </summary>
        /// <param name="aSection">The section to return a list of values for</param>
        /// <returns>A string collection of values in the requested section</returns>
        [IsTested]
        public StringCollection ReadSectionValues(String aSection)
        {
            StringCollection aCollection = new StringCollection();

            foreach (IniFileLine ifl in this)
            {
                if (ifl.Section.Equals(aSection) && !String.IsNullOrWhiteSpace(ifl.Value)) aCollection.Add(ifl.Value);
            }
            return aCollection;
        }

        /// <summary>
        /// Reads a string value 
        /// </summary>
        /// <param name="aSection">The section in the file to look for with a keyvalue pair with a given key.</param>
        /// <param name="aKey">The keyname of the value pair in the section which is to be read and returned</param>
        /// <param name="aDefaultValue">A coalesing value if the key is not found in the section</param>
        /// <returns>The string value from the ini file data section under the requested key; or the aDefault value string if the key is not found.</returns>
        /// <remarks>Performs keyname matching on case insesitive keyname</remarks>
        [IsTested]
        public String ReadString(String aSection, String aKey, String aDefaultValue)
        {
            foreach (IniFileLine ifl in this)
                if (ifl.Section.Equals(aSection, StringComparison.OrdinalIgnoreCase) && ifl.Key.Equals(aKey, StringComparison.OrdinalIgnoreCase))
                    return ifl.Value;

            // A missing key is written back only when AutoWrite is on and the default is not
            // empty. An empty default never creates an entry.
            if (AutoWrite && !String.IsNullOrEmpty(aDefaultValue)) WriteString(aSection, aKey, aDefaultValue);
            return aDefaultValue;
        }

        /// <summary>
        /// Verify an array against a checksum string in the section of ini file
        /// </summary>
        /// <param name="aSection"> the section to find binary data</param> 
        /// <param name="aKey"> the KeyValue of binary data (and valid checksum string)</param> 
        /// <param name="aValue"> A reference to the calling byte array to populate from the string.</param>
        /// <returns>Matching checksum if sizes match, else 0 (no valid data returned)</returns>
        public byte ReadStruct(string aSection, string aKey, ref byte[] aValue)
        {
            string sHex = this.ReadString(aSection, aKey, "");
            //the file is encoded as HEX so each byte is represented as a 2 character string.

            int bytesize = 2; //for a byte

            //if string is wrong size return failure & byte array is left unchanged.
            if (sHex.Length / bytesize != aValue.Length)
            {
                Debug.WriteLine($"Struct size mismatch {sHex.Length / bytesize} {aValue.Length}");
                return 0;
            }

            for (int i = 0; i < aValue.Length; i++)
                aValue[i] = Convert.ToByte(sHex.Substring(i * bytesize, bytesize), 16);

            //calculate the checksum of the whole string
            return CalcCheckSum(sHex);

        }
        /// <summary>
        /// Verify an array against a checksum string in the section of ini file
        /// </summary>
        /// <param name="aSection"> the section to find binary data</param> 
        /// <param name="aKey"> the KeyValue of binary data (and valid checksum string)</param> 
        /// <param name="aValue"> A reference to the calling array to populate from the string.</param>
        /// <returns>Matching checksum if sizes match, else 0 (no valid data returned)</returns>
        public byte ReadStruct(string aSection, string aKey, ref ushort[] aValue)
        {
            string sHex = this.ReadString(aSection, aKey, "");
            //the file is encoded as HEX so each word is represented as a 4 character string.

            int wordsize = 4;

            //if string is wrong size return failure & array is left unchanged.
            if (sHex.Length / wordsize != aValue.Length)
            {
                Debug.WriteLine($"Struct size mismatch {sHex.Length / wordsize} {aValue.Length}");
                return 0;
            }

            for (int i = 0; i < aValue.Length; i++)
                aValue[i] = Convert.ToUInt16(sHex.Substring(i * wordsize, wordsize), 16);

            //calculate the checksum of the whole string
            return CalcCheckSum(sHex);

        }
        /// <summary>
        /// Verify an array against a checksum string in the section of ini file
        /// </summary>
        /// <param name="aSection"> the section to find binary data</param> 
        /// <param name="aKey"> the KeyValue of binary data (and valid checksum string)</param> 
        /// <param name="aValue"> A reference to the calling array to populate from the string.</param>
        /// <returns>Matching checksum if sizes match, else 0 (no valid data returned)</returns>

        public byte ReadStruct(string aSection, string aKey, ref uint[] aValue)
        {
            string sHex = this.ReadString(aSection, aKey, "");
            //the file is encoded as HEX so each dword is represented as a 8 character string.

            int dwordsize = 8;

            //if string is wrong size return failure & array is left unchanged.
            if (sHex.Length / dwordsize != aValue.Length)
            {
                Debug.WriteLine($"Struct size mismatch {sHex.Length / dwordsize} {aValue.Length}");
                return 0;
            }

            for (int i = 0; i < aValue.Length; i++)
                aValue[i] = Convert.ToUInt32(sHex.Substring(i * dwordsize, dwordsize), 16);

            //calculate the checksum of the whole string
            return CalcCheckSum(sHex);

        }

        /// <summary>
        /// Reads a Time value from the ini collection.
        /// <para>Times are specified and return as a DateTime. Time only operates on the HH:MM:SS portion of the value - dates are ignored</para>
        /// </summary>
        /// <param name="aSection">The section in the file to look for keyvalue pair with key.</param>
        /// <param name="aKey">A case-insensitive keyname of a value pair in the section</param>
        /// <param name="aDefault">The default Time value, used if section or key does not exist.</param>
        /// <returns>The Time value from the ini file, or the default value; if the value is not found or in an unknown format.</returns>
        /// <remarks>The DateTime return value refers to January 1st, 0001.</remarks>
        [IsTested]
        public DateTime ReadTime(string aSection, string aKey, DateTime aDefault)
        {
            String s = ReadString(aSection, aKey, aDefault.ToString());
            DateTime aTime = new DateTime(); //default initialization zero ticks
            // Unlike the other readers, this one never checks ValueExists and never writes back
            // under AutoWrite. A parse failure returns aDefault with its date part intact, not
            // just its time.
            if (DateTime.TryParse(s, out aTime))
                return new DateTime() + aTime.TimeOfDay; //Only return the time portion
            else return aDefault; //If time unsuccessful parse, return requested value
        }

        /// <summary>
        /// Rename the ini file (renames inifile record and copies to target - deletes old file
        /// </summary>
        /// <param name="aFileName">FileName to save ini data</param>
        [IsTested]
        public void Rename(string aFileName)
        {
            // The old name is captured before SaveToFile changes FileName. The old file is deleted
            // only after the new one has been written, and only when it is another file.
            string sFileName = FileName;
            SaveToFile(aFileName);
            if (File.Exists(sFileName) && !sFileName.Equals(FileName, StringComparison.OrdinalIgnoreCase)) File.Delete(sFileName);
        }

        /// <summary>
        /// Writes the ini file data to disk
        /// </summary>
        /// <param name="aFileName">FileName to save ini data</param>
        /// <remarks>Transient mode Ini files will save to disk, but doing so will activate the ini file and change transient to false</remarks>
        [IsTested]
        public void SaveToFile(String aFileName)
        {
            // Saving a transient instance to a named file turns it into a file-backed one for
            // good. Saving with an empty name while transient writes nothing.
            if (Transient && !String.IsNullOrEmpty(aFileName))
            {
                Transient = false;  //change to non-transient ini file
                Debug.WriteLine($"IniFile changed to non-transient file '{aFileName}'");
            }
            if (!Transient)
            {

                // An empty name falls back to AppIni. A bare file name goes under AppData, which
                // is the shared folder for a public install.
                _SetFileName(aFileName);

                //Create AppData if it doesn't exist
                if (!Directory.Exists(Path.GetDirectoryName(FileName))) Directory.CreateDirectory(Path.GetDirectoryName(FileName));

                using (StreamWriter aWriter = new StreamWriter(FileName, false, IniFileEncoding))   //true allows append 
                {
                    aWriter.Write(this.Text);
                }

                fDirty = false;
            }

        }

        /// <summary>
        /// Checks if a section in the ini collection exists and if it contains
        /// <para> case insensitive key value pairs</para>
        /// </summary>
        /// <param name="aSection">Section name to lookup in the ini collection</param>
        /// <returns>Boolean true if a section ( [section] ) with one or more value pairs of at least 1 value pair exists in the collection; otherwise false.</returns>
        [IsTested]
        public bool SectionExists(String aSection)
        {
            // A section that holds only a comment line also counts as existing.
            foreach (IniFileLine ifl in this)
                if (ifl.Section.Equals(aSection, StringComparison.OrdinalIgnoreCase)) return true;

            return false;
        }

        /// <summary>
        /// Testing/debug utility to allow console application reflected exec of test status\coverage diagnostics for the class
        /// </summary>
        /// <param name="tested">Set true to print isTested measured methods within the IniFile class</param>
        public void TestStatus(bool tested)
        {
            Console.WriteLine($"[{this.ToString()}]");
            Console.WriteLine(";Start of class test status...");

            foreach (MethodInfo mi in typeof(IniFile).GetMethods())
            {
                var cm = mi.DeclaringType;

                //don't print extra information
                if (cm.Name.Equals("IniFile", StringComparison.OrdinalIgnoreCase))
                    if (tested == IsMemberTested(mi)) //only print requested tests
                    {
                        // Only methods declared on this class are listed. The tested argument
                        // chooses between the marked and the unmarked ones.
                        if (IsMemberTested(mi)) Console.WriteLine($"{cm.Name}.{mi.Name}()=tested");
                        else Console.WriteLine($"{cm.Name}.{mi.Name}()=untested");
                    }

            }

            Console.WriteLine(";...End of test status");

        }


        /// <summary>
        /// Update the backing file with current memory contents of the IniFile class (filename maintained)
        /// </summary>
        public void UpdateFile()
        {
            SaveToFile(this.FileName);
        }

        /// <summary>
        /// Checks if a value within a section exists in the ini collection.
        /// </summary>
        /// <param name="aSection">Section name to lookup in the ini collection</param>
        /// <param name="aKey">A string containing the case insensitive keyname to look for in the backing collection</param>
        /// <returns>Boolean true if the key passed is part of the aSection key=value pairs; otherwise false.</returns>
        [IsTested]
        public bool ValueExists(String aSection, String aKey)
        {
            foreach (IniFileLine ifl in this)
                if (ifl.Section.Equals(aSection, StringComparison.OrdinalIgnoreCase) && ifl.Key.Equals(aKey, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
        /// <summary>
        /// Universal object writer
        /// </summary>
        /// <typeparam name="T">Type consumed</typeparam>
        /// <param name="aSection">section with key</param>
        /// <param name="aKey">member key</param>
        /// <param name="aValue">object to write</param>
        /// <param name="aComment">optional comment for write</param>
        public void Write<T>(string aSection, string aKey, T aValue, string aComment = "")
        {
            Type TType = typeof(T); //used for switch value
            string sTypeName = TType.Name;

            switch (sTypeName)
            {
                case "Double":
                    WriteDouble(aSection, aKey, (Double)(Object)aValue, aComment);
                    break;
                case "String":
                    WriteString(aSection, aKey, (String)(Object)aValue, aComment);
                    break;
                case "Boolean":
                    WriteBool(aSection, aKey, (Boolean)(Object)aValue, aComment);
                    break;

                //Following types are written with their string representation.
                case "Byte":
                case "Int16":
                case "UInt16":
                case "Int32":
                case "UInt32":
                case "Int64":
                case "UInt64":
                    WriteString(aSection, aKey, aValue.ToString(), aComment);
                    break;

                //Set Date, time, or datetime specific
                case "DateTime":
                    DateTime aDateTimeValue = (DateTime)(object)aValue;
                    if (aDateTimeValue.Date.Ticks == aDateTimeValue.Ticks)     //if it is Date...
                        WriteDate(aSection, aKey, aDateTimeValue, aComment);
                    else if (aDateTimeValue.Date.Ticks == 0)       //if it is Time...
                        WriteTime(aSection, aKey, aDateTimeValue, aComment);
                    else                                              //if it is DateTime
                        WriteDateTime(aSection, aKey, aDateTimeValue, aComment);
                    break;

                case "Color":
                    WriteString(aSection, aKey, ((Color)(Object)aValue).Name, aComment);
                    break;

                case "Byte[]":
                    WriteStruct(aSection, aKey, (Byte[])(Object)aValue, aComment);
                    break;

                case "UInt16[]":
                    WriteStruct(aSection, aKey, (UInt16[])(Object)aValue, aComment);
                    break;

                case "UInt32[]":
                    WriteStruct(aSection, aKey, (UInt32[])(Object)aValue, aComment);
                    break;

                default:
                    Debug.WriteLine($"Unsupported Type '{TType.Name}' for 'Write<T>'");
                    break;
            }

        }

        /// <summary>
        /// Write an boolean value to the collection for sa=ving later 
        /// </summary>
        /// <param name="aSection">The section to write thhe entry</param>
        /// <param name="aKey">the key for a keyvalue pair being written</param>
        /// <param name="aValue">The boolean value to save with the passed key</param>
        /// <param name="aComment">An option comment to append to the comment line within the pair</param>
        [IsTested]
        public void WriteBool(string aSection, string aKey, bool aValue, string aComment = "")
        {
            WriteInteger(aSection, aKey, aValue ? 1 : 0, aComment); //Delegates on int bool
        }

        /// <summary>
        /// Write an byte value to the collection for saving later 
        /// </summary>
        /// <param name="aSection">The section to write thhe entry</param>
        /// <param name="aKey">the key for a keyvalue pair being written</param>
        /// <param name="aValue">The byte value to save with the passed key</param>
        /// <param name="aComment">An option comment to append to the comment line within the pair</param>
        [IsTested]
        public void WriteByte(string aSection, string aKey, byte aValue, string aComment = "")
        {
            WriteString(aSection, aKey, aValue.ToString(), aComment);
        }

        /// <summary>
        /// Writes a comment on the existing key value pair segment (Format <c>Key=Value ; comment</c>).
        /// </summary>
        /// <param name="aSection">The section of the pair</param>
        /// <param name="aKey">The case-insensitive key of the pair in the section</param>
        /// <param name="aComment">The comment string to write</param>
        [IsTested]
        public void WriteComment(string aSection, string aKey, string aComment = "")
        {
            if (ValueExists(aSection, aKey)) WriteString(aSection, aKey, ReadString(aSection, aKey, String.Empty), aComment);
        }

        /// <summary>
        /// Write the Date for saving later (on destruction)
        /// <para>Only the Date portion of the value is used.</para>
        /// </summary>
        /// <param name="aSection">The section of the file to write to</param>
        /// <param name="aKey">The key of the value pair to write.  Always overwrites any existing Date value.</param>
        /// <param name="aValue">The Date (and Time) Value to write.  The date value is written without the time.</param>
        /// <param name="aComment">An optional comment to append at the end of the line.</param>
        [IsTested]
        public void WriteDate(String aSection, String aKey, DateTime aValue, String aComment = "")
        {
            // Date and DateTime values are written with the current culture's format.
            // DateTime.TryParse in the readers uses the same culture, so a file read under a
            // different culture can fail to parse and fall back to the default.
            WriteString(aSection, aKey, aValue.Date.ToString(), aComment);
        }

        /// <summary>
        /// Write the DateTime for saving later (on destruction)
        /// </summary>
        /// <param name="aSection">The section of the file to write to</param>
        /// <param name="aKey">The key of the value pair to write. Always overwrites any existing DateTime value.</param>
        /// <param name="aValue">The DateTime Value to write</param>
        /// <param name="aComment">An optional comment to append at the end of the line.</param>
        [IsTested]
        public void WriteDateTime(String aSection, String aKey, DateTime aValue, String aComment = "")
        {
            WriteString(aSection, aKey, aValue.ToString(), aComment);
        }

        /// <summary>
        /// Generalized dictionary writer of default type (string)
        /// </summary>
        /// <typeparam name="T">Type for key element</typeparam>
        /// <typeparam name="U">Type for object element</typeparam>
        /// <param name="aSection">The section key in the file to prefix the dictionary of key-values.</param>
        /// <param name="aKey">A case-insensitive keyname of the dictionary in the section</param>
        /// <param name="aValue">A dictionary object of the templated types defined.</param>
        public void WriteDictionary<T, U>(String aSection, String aKey, Dictionary<T, U> aValue)
        {
            WriteDictionary<T, U>(aSection, aKey, aValue, delegate (U aConvert) { return aConvert.ToString(); });
        }

        /// <summary>
        /// Overloaded generalized dictionary writer
        /// </summary>
        /// <typeparam name="T">Type for key element</typeparam>
        /// <typeparam name="U">Type for object element</typeparam>
        /// <param name="aSection">The section key in the file to prefix the dictionary of key-values.</param>
        /// <param name="aKey">A case-insensitive keyname of the dictionary in the section</param>
        /// <param name="aValue">A dictionary object of the templated types defined.</param>
        /// <param name="aConvert">A lambda expression for the object convert statement</param>
        /// <example>An example of this method writing the dictionary as strings "dict.WriteDictionary(section,myDict,delegate (string aConvert) { return convert.ToString(); }));"</example>
        public void WriteDictionary<T, U>(String aSection, String aKey, Dictionary<T, U> aValue, Func<U, String> aConvert)
        {
            //append on to sl keeping keyvalue line format contained in the string list.
            WriteInteger(aSection, $"{aKey}.Count", aValue.Count, "");
            int i = 1;
            foreach (KeyValuePair<T, U> item in aValue)
            {
                WriteString(aSection, $"{aKey}_{i.ToString("000")}.Key", item.Key.ToString(), "");
                WriteString(aSection, $"{aKey}_{i.ToString("000")}.Value", aConvert(item.Value), "");
                i++;
            }
        }

        /// <summary>
        /// Write an double value to the collection for saving later
        /// </summary>
        /// <param name="aSection">The section to write thhe entry</param>
        /// <param name="aKey">the key for a keyvalue pair being written</param>
        /// <param name="aValue">The double value to save with the passed key</param>
        /// <param name="aComment">An option comment to append to the comment line within the pair</param>
        [IsTested]
        public void WriteDouble(string aSection, string aKey, double aValue, string aComment = "")
        {
            // The double is written with the current culture. FixTryParse accepts either
            // separator, so files stay readable across cultures that use '.' or ','.
            WriteString(aSection, aKey, aValue.ToString(), aComment);
        }

        /// <summary>
        /// Encrypts the keyvalue pair with the SaltAndKeys parameter passed
        /// </summary>
        /// <param name="aSection">the section to append to at the end of the list for saving later</param>
        /// <param name="aKey">the keyname for the keyvalue pair to write in the specified section</param>
        /// <param name="aValue">the value to write</param>
        /// <param name="aSaltAndKeys">SaltAndKeys for encrypt methods</param>
        /// <param name="aComment">optional comments to append - default = no comment - in addition to the optional; comment line identifier at the end of the ini collection string list value</param>
        /// <seealso cref="IniFile.ReadEncryptedString(string, string, string, SaltAndKeys)"/>
        public void WriteEncryptedString(string aSection, string aKey, string aValue, SaltAndKeys aSaltAndKeys, string aComment = "")
        {
            using (EncryptIt aEncryption = new EncryptIt(aSaltAndKeys))
                WriteString(aSection, aKey, aEncryption.Encrypt(aValue), aComment);
        }

        /// <summary>
        /// Write an enumeration value to the collection for saving later 
        /// </summary>
        /// <param name="aSection">The section to write thhe entry</param>
        /// <param name="aKey">the key for a keyvalue pair being written</param>
        /// <param name="aValue">The enumeration value to save with the passed key</param>
        /// <param name="aComment">An option comment to append to the comment line within the pair</param>
        [IsTested]
        public void WriteEnum<T>(string aSection, string aKey, Enum aValue, string aComment = "")
        {
            WriteString(aSection, aKey, aValue.ToString(), aComment);
        }

        /// <summary>
        /// Write an integer value to the collection for saving later 
        /// </summary>
        /// <param name="aSection">The section to write thhe entry</param>
        /// <param name="aKey">the key for a keyvalue pair being written</param>
        /// <param name="aValue">The integer value to save with the passed key</param>
        /// <param name="aComment">An option comment to append to the comment line within the pair</param>
        [IsTested]
        public void WriteInteger(string aSection, string aKey, int aValue, string aComment = "")
        {
            WriteString(aSection, aKey, aValue.ToString(), aComment);
        }

        /// <summary>
        /// Write an integer value to the collection for saving later 
        /// </summary>
        /// <param name="aSection">The section to write thhe entry</param>
        /// <param name="aKey">the key for a keyvalue pair being written</param>
        /// <param name="aValue">The long value to save with the passed key</param>
        /// <param name="aComment">An option comment to append to the comment line within the pair</param>
        [IsTested]
        public void WriteInteger(string aSection, string aKey, long aValue, string aComment = "")
        {
            WriteString(aSection, aKey, aValue.ToString(), aComment);
        }

        /// <summary>
        /// Write a list to the collection for saving later, delimited with the character specified followed by a space.
        /// </summary>
        /// <param name="aSection">The section to write thhe entry</param>
        /// <param name="aKey">the key for a keyvalue pair being written</param>
        /// <param name="aValue">The list to save with the passed key</param>
        /// <param name="aDelimiter">The delimiter to use with the aValue list join to create the resulting string value </param>
        public void WriteList(string aSection, string aKey, List<string> aValue, char aDelimiter)
        {
            // Items that contain the delimiter, or that are blank, do not round-trip through
            // ReadList.
            string sValue = string.Join(aDelimiter + " ", aValue.ToArray()); //Changed to Array
            WriteString(aSection, aKey, sValue);
        }

        /// <summary>
        /// Write a list to the collection for saving later, delimited with the character specified followed by a space.
        /// </summary>
        /// <param name="aSection">The section to write thhe entry</param>
        /// <param name="aKey">the key for a keyvalue pair being written</param>
        /// <param name="aValue">The list to save with the passed key</param>
        /// <param name="aDelimiter">The delimiter to use with the aValue list join to create the resulting string value </param>
        public void WriteList<T>(string aSection, string aKey, List<T> aValue, char aDelimiter)
        {
            WriteList(aSection, aKey, aValue.ConvertAll<string>(new Converter<T, string>(p => p.ToString())), aDelimiter);
        }

        /// <summary>
        /// Generalized Object writer Shortcut for switch( ((Object)aValue).GetType() )
        /// </summary>
        /// <param name="aSection">The section to write the entry</param>
        /// <param name="aKey">The key for the keyvalue pair being written</param>
        /// <param name="aValue">The object value to save with the passed key</param>
        public void WriteObject(string aSection, string aKey, object aValue, string aComment = "")
        {
            Type TType = aValue.GetType(); //used for switch value
            String sTypeName = TType.Name;

            switch (sTypeName)
            {
                case "Double": WriteDouble(aSection, aKey, (Double)aValue, aComment); break;

                case "String": WriteString(aSection, aKey, (String)aValue, aComment); break;

                case "Boolean": WriteBool(aSection, aKey, (Boolean)aValue, aComment); break;

                //Following types are written with their string representation.
                case "Byte":
                case "Int16":
                case "UInt16":
                case "Int32":
                case "UInt32":
                case "Int64":
                case "UInt64":
                    WriteString(aSection, aKey, aValue.ToString(), aComment);
                    break;

                //Set Date, time, or datetime specific
                case "DateTime":
                    DateTime aDateTimeValue = (DateTime)aValue;
                    if (aDateTimeValue.Date.Ticks == aDateTimeValue.Ticks)     //if it is Date..
                        WriteDate(aSection, aKey, aDateTimeValue, aComment);
                    else if (aDateTimeValue.Date.Ticks == 0)       //if it is Time...
                        WriteTime(aSection, aKey, aDateTimeValue, aComment);
                    else                                              //if it is DateTime
                        WriteDateTime(aSection, aKey, aDateTimeValue, aComment);
                    break;


                case "Byte[]": WriteStruct(aSection, aKey, (Byte[])aValue, aComment); break;

                case "UInt16[]": WriteStruct(aSection, aKey, (UInt16[])aValue, aComment); break;

                case "UInt32[]": WriteStruct(aSection, aKey, (UInt32[])aValue, aComment); break;

                default: Debug.WriteLine($"Unsupported Type '{TType.Name}' for 'Write<T>'"); break;
            }
        }

        /// <summary>
        /// Write a string value to the collection along with an optional comment
        /// </summary>
        /// <param name="aSection">The section to write thhe entry</param>
        /// <param name="aKey">A string containing the keyname of value pair to write ro</param>
        /// <param name="aValue">The string value to write with the keyname</param>
        /// <param name="aComment">An optional comment comprised of a string containing characters (and separated with spaces)</param>
        [IsTested]
        public void WriteString(String aSection, String aKey, String aValue, string aComment = "")
        {

            int iind = -1;

            foreach (IniFileLine ifl in this)
            {
                if (ifl.Section.Equals(aSection, StringComparison.OrdinalIgnoreCase))
                {
                    // iind tracks the last line seen in the matching section. A new key is
                    // inserted directly after it, so it stays inside its section even when the
                    // section's lines are scattered through the file.
                    iind = IndexOf(ifl); //even if file was out of order, retain last key with preserve comment since it's the last key inserting at end.

                    if (ifl.Key.Equals(aKey, StringComparison.OrdinalIgnoreCase))
                    {
                        ifl.Value = aValue;

                        // A null comment clears any existing comment. An empty or whitespace
                        // comment leaves the existing one untouched, which is how plain
                        // WriteString calls keep earlier comments.
                        if (aComment == null) ifl.Comment = String.Empty;
                        else
                        {
                            // CR, LF and tab are stored as the escape text \r, \n and \t so a
                            // comment stays on one line. ReadComment turns them back into control
                            // characters.
                            string c = aComment.Replace("\r", @"\r").Replace("\n", @"\n").Replace("\t", @"\t");
                            if (!String.IsNullOrWhiteSpace(c)) ifl.Comment = c;
                        }

                        fDirty = true;

                        return;
                    }
                }
            }

            // A section that is not found is appended at the end of the collection. _GetText then
            // writes a new header for it.
            if (iind == -1) Add(new IniFileLine(aSection, aKey, aValue, aComment));
            else Insert(iind + 1, new IniFileLine(aSection, aKey, aValue, aComment));

        }

        /// <summary>
        /// Writes a hex checksum string for an array to save state
        /// <para>Writes the uint8_t array to create a hex ascii string for the section and then</para>
        /// <para>returns an aggregate checksum 0x00-0xff of the entire string so that verifications can be made.</para>
        /// <para>This protects the payload from incidental corruption like edit.</para>
        /// </summary>
        /// <param name="aSection">Section name of the ini file</param>
        /// <param name="aKey">case insesitive KeyName of member within the section</param>
        /// <param name="aValue">the array to write out to ini file</param>
        /// <returns>An 8-bit checksum for later validation of payload data</returns>
        public byte WriteStruct(String aSection, String aKey, Byte[] aValue, string aComment = "")
        {
            int bytesize = 2; //a byte is only 2 Hex chars

            //convert each byte to the proper hex string (2 chars)
            String sValue = String.Join(String.Empty, Array.ConvertAll<byte, string>(aValue, delegate (byte x) { return x.ToString($"X{bytesize}"); }));

            //append to ini file and return checksum
            WriteString(aSection, aKey, sValue, aComment);

            Debug.WriteLine(sValue);
            //return 0xVV 
            return CalcCheckSum(sValue);
        }

        /// <summary>
        /// Writes a hex checksum string for an array to save state
        /// <para>Writes the uint16_t array to create a hex ascii string for the section and then</para>
        /// <para>returns an aggregate checksum 0x00-0xff of the entire string so that verifications can be made.</para>
        /// <para>This protects the payload from incidental corruption like edit.</para>
        /// </summary>
        /// <param name="aSection">Section name of the ini file</param>
        /// <param name="aKey">case insesitive KeyName of member within the section</param>
        /// <param name="aValue">the array to write out to ini file</param>
        /// <returns>An 8-bit checksum for later validation of payload data</returns>
        public byte WriteStruct(String aSection, String aKey, UInt16[] aValue, string aComment = "")
        {
            int wordsize = 4; //a word is two bytes - four Hex chars 

            //convert each word to the proper hex string (4 chars)
            String sValue = String.Join(String.Empty, Array.ConvertAll<UInt16, string>(aValue, delegate (UInt16 x) { return x.ToString($"X{wordsize}"); }));

            //append to ini file and return checksum
            WriteString(aSection, aKey, sValue, aComment);
            Debug.WriteLine(sValue);
            //return 0xVV 
            return CalcCheckSum(sValue);
        }

        /// <summary>
        /// Writes a hex checksum string for an array to save state
        /// <para>Writes the uint32_t array to create a hex ascii string for the section and then</para>
        /// <para>returns an aggregate checksum 0x00-0xff of the entire string so that verifications can be made.</para>
        /// <para>This protects the payload from incidental corruption like edit.</para>
        /// </summary>
        /// <param name="aSection">Section name of the ini file</param>
        /// <param name="aKey">case insesitive KeyName of member within the section</param>
        /// <param name="aValue">the array to write out to ini file</param>
        /// <returns>An 8-bit checksum for later validation of payload data</returns>
        public byte WriteStruct(String aSection, String aKey, UInt32[] aValue, string aComment = "")
        {
            int dwordsize = 8; //a dword is four bytes - eight Hex chars
            //convert each dword to the proper hex string (8 chars)
            String sValue = String.Join(String.Empty, Array.ConvertAll<UInt32, string>(aValue, delegate (UInt32 x) { return x.ToString($"X{dwordsize}"); }));

            //append to ini file and return checksum
            WriteString(aSection, aKey, sValue, aComment);
            Debug.WriteLine(sValue);
            //return 0xVV 
            return CalcCheckSum(sValue);
        }

        /// <summary>
        /// Write the Time for saving later (on destruction)
        /// <para>Times are treated as a time of day with no specific day. The date is not part of the value saved and only the Time of the day portion of the value is used.</para>
        /// </summary>
        /// <param name="aSection">The section of the file to write to</param>
        /// <param name="aKey">The key of the value pair to write.  Always overwrites any existing Time value.</param>
        /// <param name="aValue">The Time (Time of day) Value to write. The date value is ignored.</param>
        /// <param name="aComment">An optional comment to append at the end of the line.</param>
        /// <remarks>DateTime must be used to call this method and only the time portion of the date time is used.</remarks>
        [IsTested]
        public void WriteTime(string aSection, string aKey, DateTime aValue, string aComment = "")
        {
            // The time is written as a TimeSpan string such as "13:45:00". DateTime.TryParse reads
            // that back as today's date with that time, and ReadTime then drops the date.
            WriteString(aSection, aKey, aValue.TimeOfDay.ToString(), aComment);

        }

        /// <summary>
        /// Insert a line at the specified index of the collection.
        /// </summary>
        /// <param name="index">zero based index at which to insert the IniFileLine object.</param>
        /// <param name="value">The IniFileLine object to insert</param>
        [IsTested]
        internal new void Insert(int index, IniFileLine value)
        {
            fDirty = true;
            List.Insert(index, value);
        }

        /// <summary>
        /// Sets the filename by appending AppData if only a file name is sent.
        /// </summary>
        /// <param name="IniFileName"></param>
        internal void _SetFileName(String IniFileName)
        {
            String FileNameOnly;
            if (String.IsNullOrEmpty(IniFileName)) FileNameOnly = IniFile.AppIni;
            else FileNameOnly = IniFileName;

            //Since we are not passed a path, use a default user setting path
            if (FileNameOnly == Path.GetFileName(FileNameOnly)) FileName = Path.Combine(IniFile.AppData, FileNameOnly);
            else FileName = Path.GetFullPath(FileNameOnly);

        }

        /// <summary>
        /// Called when inserted item succeeds
        /// </summary>
        /// <param name="index">The zero based index of the insertion</param>
        /// <param name="value">The value being inserted into a collection</param>
        protected override void OnInsert(Int32 index, Object value)
        {
        }

        /// <summary>
        /// Called when element is removed
        /// </summary>
        /// <param name="index">The zero based index of the operation</param>
        /// <param name="value">The value being removed from a collection</param>
        protected override void OnRemove(Int32 index, Object value)
        {
        }

        /// <summary>
        /// Called when Set() successfully returns
        /// </summary>
        /// <param name="index">The zero based index of the Set</param>
        /// <param name="oldValue">The value added to the collection being replaced</param>
        /// <param name="newValue">The value supplied replacing the existing, or default, content</param>
        protected override void OnSet(Int32 index, Object oldValue, Object newValue)
        {
        }

        /// <summary>
        /// Validates that the object passed for modification is an ini file line
        /// </summary>
        /// <param name="value">value to add to list collection from operations</param>
        /// <exception cref="System.ArgumentException">
        /// If the type passed is not IniFileLine</exception>
        protected override void OnValidate(Object value)
        {
            // This runs before every insert, set and remove on the list. The exact type check
            // rejects any other object, including subclasses.
            if (value.GetType() != typeof(IniFileLine))
                throw new ArgumentException("value must be of type IniLine.", "value");
        }

        /// <summary>
        /// Reflected call to determine coverage of all testable methods in IniFile
        /// </summary>
        /// <param name="member">The member method in the IniFile class</param>
        /// <returns>True if marked IsTested, else false</returns>
        [IsTested]
        private static bool IsMemberTested(MemberInfo member)
        {
            object[] attribs = member.GetCustomAttributes(true);

            foreach (object item in attribs)
                if (item is IsTestedAttribute) return true;

            return false;
        }

        /// <summary>
        /// Adds an IniFileLine to the IniFile class for saving later
        /// </summary>
        /// <param name="value">A valid IniFileLine class (Create using: <c>IniFileLine(aSection, aKey, aValue, aComment)</c> )(they're all strings by default)</param>
        /// <returns>The index where the line was added.</returns>
        /// <remarks>Set fDirty to meet class design needs</remarks>
        [IsTested]
        private int Add(IniFileLine value)
        {
            fDirty = true;
            return List.Add(value);
        }

        /// <summary>
        /// Calculates the checksum (TWOS complement) of the content of a hex string.
        /// <para>Reguires even number of characters string input.</para>
        /// <para>Used to save identity and integrity of payload data in IniFile for saved object states.</para>
        /// </summary>
        /// <param name="aValue">any even numbered length string (intended to be hex data)</param>
        /// <returns>A hex byte value 0x00-0xff</returns>
        private byte CalcCheckSum(string aValue)
        {
            //the file is encoded as HEX so each byte is represented as a 2 character string.
            int bytesize = 2; //2 Chars per byte

            byte sum = 0;

            // This sums every 2-character hex byte modulo 256 and negates it. For example,
            // "0102FF" gives sum 0x02, and ~0x02 + 1 = 0xFE. Adding the checksum to the sum gives
            // 0.
            for (int i = 0; i < aValue.Length / bytesize; i++)
                sum += Convert.ToByte(aValue.Substring(i * bytesize, bytesize), 16);

            sum ^= 0xff; //twos complement
            sum++;

            return sum;
        }

        /// <summary>
        /// Determines whether the IniFile data collection contains a specific line.
        /// </summary>
        /// <param name="value">The specified line to lookup in the list</param>
        /// <returns><see langword="true"/> if the specified value is found in the list; otherwise, <see langword="false"/></returns>
        /// <seealso cref="IniFile.ValueExists(string, string)"/> 
        private bool Contains(IniFileLine value)
        {
            return List.Contains(value);
        }

        private String Fix(String number)
        {
            // Both '.' and ',' are turned into the current culture's decimal separator. A
            // thousands separator is therefore read as a decimal point: "1,234.5" becomes a value
            // with two separators and fails to parse.
            return number.Trim().Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(",", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        }
        private double FixParse(String number)
        {
            return double.Parse(Fix(number));
        }

        private bool FixTryParse(String number, out double Result)
        {
            return double.TryParse(Fix(number), out Result);
        }
        /// <summary>
        /// Searches for the specified index of value found within the data collection.
        /// </summary>
        /// <param name="value">an IniFileLine object to lookup in the backing collection<para>Create using: <c>IniFileLine(aSection, aKey, aValue, aComment)</c> </para></param>
        /// <returns>The zero based index of the value in the collection, or -1 if the value were not found.</returns>
        private int IndexOf(IniFileLine value)
        {
            return List.IndexOf(value);
        }

        /// <summary>
        /// Erases an IniFileLine line from the backing store
        /// </summary>
        /// <param name="value">an IniFileLine object to lookup in the backing collection<para>Create using: <c>IniFileLine(aSection, aKey, aValue, aComment)</c></para></param>
        private void Remove(IniFileLine value)
        {
            fDirty = true;
            List.Remove(value);
        }

        /// <summary>
        /// Comparer to organize the key value pairs into section order - sort groups
        /// </summary>
        private void Sort()
        {
            fDirty = true;
            IComparer myComp = new SectionSorter();
            InnerList.Sort(myComp);
        }

        /// <summary>
        /// Fires the change event Save to Ini File.
        /// </summary>
        /// <param name="sender">Object generating request</param>
        /// <param name="e">Property event args for the change</param>
        private void _Bag_SetValue(object sender, PropertySpecEventArgs e)
        {
            Debug.WriteLine("[" + e.Property.Category + "]");
            if (e.Value != null) Debug.WriteLine(e.Property.Name + "=" + e.Value);
            else Debug.WriteLine(e.Property.Name);

            // Edits in the grid are written back through WriteString using the category as
            // section. With AutoUpdate on, every single change saves the whole file.
            WriteString(e.Property.Category, e.Property.Name, e.Value?.ToString(), e.Property.Description);
            if (AutoUpdate) UpdateFile();
        }

        /// <summary>
        /// Md5s the specified input.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>A guid reflecting the "made up" hash of the input.</returns>
        private static Guid _Md5Guid(string input)
        {
            MD5 md5 = MD5.Create();
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            Guid md5Guid = new Guid(hash);

            return md5Guid;
        }

        /// <summary>
        /// Returns the textual contents of the iniFile data collection.
        /// </summary>
        /// <returns>
        /// A string value containing the entire collection of comments and ini data, including section and comment names and encoding <c>CR``LF</c> standard.</returns>
        /// <seealso cref="IniFile.Text"/> 
        [IsTested]
        private String _GetText()
        {
            // Lines are written in collection order. A section header is written again whenever
            // the section changes, so lines of one section that are not next to each other produce
            // duplicate headers. Sort groups them.
            StringWriter sw = new StringWriter();
            string section = "";

            foreach (IniFileLine ifl in this)
            {
                // Lines with an empty section are dropped on output, so comment-only lines that
                // came before the first header are lost when the file is saved.
                if (ifl.Section.Length == 0) continue; //can't handle empty section

                if (!section.Equals(ifl.Section, StringComparison.OrdinalIgnoreCase))
                {
                    //if we are not in the first section pad with a CRLF to set it off from the previous content
                    if (section.Length != 0) sw.WriteLine("");
                    sw.WriteLine($"[{ifl.Section}]");
                    section = ifl.Section;
                }

                if (ifl.Comment.Length == 0)
                {

                    if (ifl.Key.Length == 0)
                    {
                        if (ifl.Value.Length != 0) sw.WriteLine($";Value only Line: '{ifl.Value}'");
                        else sw.WriteLine(";Empty Line");
                    }
                    else
                    {
                        if (!String.IsNullOrWhiteSpace(ifl.Value)) sw.WriteLine($"{ifl.Key}={ifl.Value}");
                        else sw.WriteLine($"{ifl.Key}{(RawSections.Contains(ifl.Section) ? "" : "=")}"); //preserve the equals unless raw is set
                    }
                }
                else
                {
                    if (ifl.Key.Length == 0)
                    {
                        if (ifl.Value.Length != 0) sw.WriteLine($";Value only Line with Comment: '{ifl.Value}' ;{ifl.Comment}");
                        else sw.WriteLine($"{ifl.Key} {" ".PadRight(Math.Max(CommentPadding - ifl.Key.Length - 2, 0))};{ifl.Comment}");
                    }
                    else
                    {
                        // The value is padded so comments line up. With CommentPadding 72 and a
                        // 10-character key, the value is padded to 60 characters, then " ;" and
                        // the comment follow. Math.Max stops long keys from producing a negative
                        // width.
                        if (!String.IsNullOrWhiteSpace(ifl.Value)) sw.WriteLine($"{ifl.Key}={ifl.Value.PadRight(Math.Max(CommentPadding - ifl.Key.Length - 2, 0))} ;{ifl.Comment}");
                        else sw.WriteLine($"{ifl.Key}{(RawSections.Contains(ifl.Section) ? " " : "=")}{" ".PadRight(Math.Max(CommentPadding - ifl.Key.Length - 2, 0))};{ifl.Comment}");
                    }
                }
            }
            return sw.ToString();
        }

        /// <summary>
        /// Determines whether [is public install] [the specified instance].
        /// </summary>
        private static bool _GetPublicInstall()
        {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Registry.LocalMachine' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            // Looks for an installer product entry matching this executable's name and
            // major.minor.build version. It reports a shared install only when that entry sits
            // under the S-1-5-18 user subkey. Any other match, or no match at all, means per-user.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData");
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'Registry.LocalMachine' is unsupported on: 'ios', 'maccatalyst', 'tvos'

            //must find a matching executable to continue
            string exePath = Path.Combine(AppDir, AppExe);
            if (File.Exists(exePath))
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(exePath);

                //get the guid from the product version
                Guid md5Guid = _Md5Guid($"{fvi.ProductMajorPart}.{fvi.ProductMinorPart}.{fvi.ProductBuildPart}");

                // This is the braced, upper-case form of the GUID, so a plain Contains test
                // against UninstallString can find it. A lower-case or unbraced form would never
                // match.
                string guid = $"{{{md5Guid.ToString().ToUpper()}}}";

                string sName = fvi.ProductName;
                string sVersion = $"{fvi.ProductMajorPart}.{fvi.ProductMinorPart}.{fvi.ProductBuildPart}";

                Debug.Print("Searching for Install Guid: {0} ({1} v{2})", guid, sName, sVersion);

                if (key != null)
                    foreach (string subkey in key.GetSubKeyNames())
                    {
                        RegistryKey subKey = key.OpenSubKey($"{subkey}\\Products");
                        if (subKey != null)
                            foreach (string item in subKey.GetSubKeyNames())
                            {
                                RegistryKey subsubKey = subKey.OpenSubKey($"{item}\\InstallProperties");
                                if (subsubKey != null)
                                {
                                    if (subsubKey.GetValue("DisplayName") != null && subsubKey.GetValue("UninstallString") != null)
                                    {
                                        if (subsubKey.GetValue("UninstallString").ToString().Contains(guid))
                                        {
                                            if (sName.Equals(subsubKey.GetValue("DisplayName")))
                                            {
                                                if (sVersion.Equals(subsubKey.GetValue("DisplayVersion")))
                                                {
                                                    Debug.Print("Install Guid detected, {2}.", guid, sName, subkey.Equals(publicSid, StringComparison.OrdinalIgnoreCase) ? "Public Install" : "Per User Install");
                                                    // This returns on the first entry that matches name,
                                                    // version and GUID. The answer depends on which user
                                                    // subkey is enumerated first when the same product
                                                    // is installed both shared and per-user.
                                                    return subkey.Equals(publicSid, StringComparison.OrdinalIgnoreCase);
                                                }
                                            }

                                        }
                                    }

                                }
                            }

                    }
                Debug.Print("Install Guid not Found, Assuming Per User Install.");
            }
            else Debug.Print("Executable not Found, Assuming Per User Install.");

            // If the key is missing or no entry matches, the result is always false, so AppData
            // and AppDoc resolve to per-user folders.
            return false; //default behavior
        }


        /// <summary>
        /// Fills the IniFileLine collection from the text of a file.
        /// </summary>
        /// <param name="value">Sections in brackets followed by data lines ("Key=value") with optional comments</param>
        [IsTested]
        private void _SetText(String value)
        {
            using (System.IO.StringReader sr = new StringReader(value))
            {
                // Clear runs before parsing, so setting Text always replaces the whole collection
                // rather than merging into it. Dispose relies on this when it sets Text to "" to
                // empty everything.
                this.Clear();
                try
                {
                    string section = "";

                    while (sr.Peek() > -1)
                    {
                        string item = sr.ReadLine().Trim();

                        string comment = "";
                        // A comment starts at the first ';' that begins the line or follows
                        // whitespace, as _GetText writes it. A ';' inside a value stays, so
                        // "Path=a;b" is read as value "a;b" and "Name=x ;note" as value "x" with
                        // comment "note". Setting IgnoreComment keeps the whole line as data.
                        Match commentBreak = Regex.Match(item, @"(^|\s);");
                        if (!IgnoreComment && commentBreak.Success) //check comments break (IgnoreComments is settable public field)
                        {
                            comment = item.Substring(commentBreak.Index + commentBreak.Length).Trim();
                            item = item.Substring(0, commentBreak.Index).Trim();
                        }
                        // A line holding only a comment becomes a line with an empty key under the
                        // current section. Comments that appear before the first section header
                        // get an empty section, and _GetText skips those when writing.
                        if ((item.Length == 0) & (comment.Length != 0))
                        {
                            Add(new IniFileLine(section, "", "", comment));
                        }
                        else if ((item.StartsWith("[")) & (item.EndsWith("]")))
                        {
                            // The section name keeps its original case. Later lookups compare
                            // sections ignoring case, but ReadSection, ReadSectionKeys and
                            // ReadSectionValues compare them exactly.
                            section = item.Substring(1, item.Length - 2);
                        }
                        else if (item.Contains("="))
                        {
                            // Only the first '=' splits key from value, so "a=b=c" gives key "a"
                            // and value "b=c".
                            string key = item.Substring(0, item.IndexOf("="));
                            string sValue = item.Substring(item.IndexOf("=") + 1);
                            // The test here is on the whole input text, not on sValue. Because the
                            // file is not empty at this point, the sValue branch is the one taken
                            // for any key line.
                            if (string.IsNullOrWhiteSpace(value))
                                Add(new IniFileLine(section, key, null, comment));
                            else
                                Add(new IniFileLine(section, key, sValue, comment));
                        }
                        else if (item.Length != 0)
                        {
                            // A line with no '=' is stored as a key with a null value. This is how
                            // entries in RawSections are kept, and _GetText writes them back
                            // without an '=' when the section is raw.
                            Add(new IniFileLine(section, item, null, comment));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any parse exception is wrapped, and the collection is left holding only the
                    // lines added before the failure.
                    throw new Exception("Error parsing String", ex);
                }
            }

        }

        /// <summary>
        /// A single line of the ini file: section, key, value and comment
        /// </summary>
        internal class IniFileLine
        {
            public IniFileLine(string aSection, string aKey, string aValue, string aComment)
            {
                this.Section = aSection.Trim();
                this.Key = aKey.Trim();
                // A null value is kept as null rather than being changed to "". Callers that test
                // Value.Length, such as _GetText, need the value to be non-null at that point.
                this.Value = String.IsNullOrEmpty(aValue) ? aValue : aValue.Trim();
                this.Comment = String.IsNullOrEmpty(aComment) ? string.Empty : aComment.Trim();
            }

            public IniFileLine(string aSection, string aKey, object aValue, string aComment) :
                this(aSection, aKey, aValue.ToString(), aComment)
            { }  //alternate constructor using object value (get string)

            public string Comment { get; set; }
            public string Key { get; set; }
            public string Section { get; set; }
            public string Value { get; set; }
        }


        /// <summary>
        /// Tested marker attribute - to assist with Unit Testing marker coverage ( IsMemberTested())
        /// </summary>
        /// <remarks>
        /// IsTestedAttribute.ToString() = Tested
        /// </remarks>
        private class IsTestedAttribute : Attribute
        {
            /// <summary>
            /// Prints the query status of the attribute
            /// </summary>
            /// <returns>The string "Tested"</returns>
            public override string ToString()
            {
                return "Tested";
            }
        }


        /// <summary>
        /// Sorting routine ordering key=value pairs by section name
        /// </summary>
        private class SectionSorter : IComparer
        {
            int IComparer.Compare(Object x, Object y)
            {
                // The comparison is the culture-sensitive string CompareTo on the section name
                // only. List.Sort is unstable, so the order of keys within a section is not
                // guaranteed to be kept.
                return ((IniFileLine)x).Section.CompareTo(((IniFileLine)y).Section);
            }
        }
    }


}
