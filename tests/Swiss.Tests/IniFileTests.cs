/*
 * Tests IniFile against text it parses, values it reads and writes, and its files and folders.
 * Each test builds an IniFile in one of two ways: from text written to a temporary file through
 * Load, or as a transient one in memory. xUnit creates a fresh instance for every test, so each
 * test gets its own folder, made in the constructor and deleted in Dispose. Some tests also touch
 * shared places: the application data folder, the HKEY_LOCAL_MACHINE registry and Console.Out.
 * Those tests clean up or restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Swiss.Tests
{
    public class IniFileTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance, formatted as 32 hex digits without hyphens, keeps parallel or
        /// earlier test runs from sharing files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SwissTests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The lines cover a comment after a value, a whole comment line, a value that itself
        /// contains '=', and a line with no '='. The numbers include 300, which is out of byte
        /// range, and a decimal written once with a comma and once with a point.
        /// </summary>
        private const string Sample =
            "[Main]\r\n" +
            "Name=Swiss ;the name\r\n" +
            "; a comment line\r\n" +
            "Path=a=b\r\n" +
            "Raw line\r\n" +
            "[Numbers]\r\n" +
            "Int=42\r\n" +
            "Long=1234567890123\r\n" +
            "Flag=True\r\n" +
            "Bit=7\r\n" +
            "Byte=300\r\n" +
            "Comma=1,5\r\n" +
            "Point=2.5\r\n";

        public IniFileTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The delete is recursive, so files the tests leave behind go too, such as
            // renamed.ini.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Always writes test.ini in this test's folder, replacing any earlier content, and loads
        /// it from that path.
        /// </summary>
        private IniFile Load(string text)
        {
            string fileName = Path.Combine(folder, "test.ini");
            File.WriteAllText(fileName, text);
            return new IniFile(fileName);
        }

        [Fact]
        public void LoadsSectionsKeysCommentsAndRawLines()
        {
            IniFile ini = Load(Sample);

            // Section and key lookups ignore case: "main" and "NAME" find "[Main]" and "Name". The
            // value is read without the trailing comment and its space.
            Assert.Equal("Swiss", ini.ReadString("main", "NAME", ""));
            Assert.Equal("the name", ini.ReadComment("Main", "Name"));
            // Only the first '=' splits key from value, so "Path=a=b" gives "a=b".
            Assert.Equal("a=b", ini.ReadString("Main", "Path", ""));
            // A line without '=' is kept as a key of its own.
            Assert.True(ini.ValueExists("Main", "Raw line"));
            Assert.False(ini.Dirty);

            // With Main listed in RawSections, Text must still start with the header and keep "Raw
            // line" as a line. The comment line must end with ";a comment line", which drops the
            // space the sample has after ';'.
            ini.RawSections.Add("Main");
            // Splitting on Environment.NewLine expects Text to use the platform's line break.
            string[] lines = ini.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal("[Main]", lines[0]);
            Assert.Contains("Raw line", lines);
            Assert.Contains(lines, l => l.EndsWith(";a comment line"));
        }

        [Fact]
        public void BareFileNameIsCreatedUnderAppData()
        {
            // A unique name means no file exists before the constructor runs.
            string name = $"swiss-{Guid.NewGuid():N}.ini";
            string expected = Path.Combine(IniFile.AppData, name);
            try
            {
                IniFile ini = new IniFile(name);
                Assert.Equal(expected, ini.FileName);
                Assert.True(File.Exists(expected));
                // The file is created empty, so the new IniFile holds no entries.
                Assert.Equal(0, ini.Count);
            }
            finally
            {
                // Deleting in finally keeps the shared AppData folder clean even when an assertion
                // fails.
                File.Delete(expected);
            }
        }

        [Fact]
        public void ReadsTypedValues()
        {
            IniFile ini = Load(Sample);

            Assert.Equal(42, ini.ReadInteger("Numbers", "Int", 0));
            Assert.Equal(1234567890123L, ini.ReadInteger("Numbers", "Long", 0L));
            Assert.True(ini.ReadBool("Numbers", "Flag", false));
            // A stored 7 reads as true, not only 1.
            Assert.True(ini.ReadBool("Numbers", "Bit", false));
            // "1,5" and "2.5" both read as decimals, so comma and point are each accepted as the
            // decimal separator.
            Assert.Equal(1.5, ini.ReadDouble("Numbers", "Comma", 0));
            Assert.Equal(2.5, ini.ReadDouble("Numbers", "Point", 0));
            Assert.Equal((byte)42, ini.ReadByte("Numbers", "Int", 0));
            // The generic Read<long> and ReadObject take their result type from the default: long,
            // then ushort.
            Assert.Equal(42L, ini.Read<long>("Numbers", "Int", 0L));
            Assert.Equal((ushort)42, ini.ReadObject("Numbers", "Int", (ushort)0));
            Assert.Equal("Swiss", ini.Read("Main", "Name", ""));
        }

        [Fact]
        public void IntegerOutOfRangeOrMalformedGivesTheDefaultAndIsNotRewritten()
        {
            IniFile ini = Load(Sample);
            ini.AutoWrite = true;

            // 300 exceeds a byte's 255, so both byte reads give the default 9.
            Assert.Equal((byte)9, ini.ReadByte("Numbers", "Byte", 9));
            Assert.Equal((byte)9, ini.Read<byte>("Numbers", "Byte", 9));
            // "Swiss" is not a number, so the integer default 3 comes back.
            Assert.Equal(3, ini.Read("Main", "Name", 3));
            // Even with AutoWrite on, a value that failed to parse keeps its stored text.
            Assert.Equal("300", ini.ReadString("Numbers", "Byte", ""));
        }

        [Fact]
        public void AutoWriteWritesMissingDefaultsBack()
        {
            IniFile ini = Load(Sample);

            // Without AutoWrite, reading a missing key does not create it.
            Assert.Equal(5, ini.ReadInteger("New", "Count", 5));
            Assert.False(ini.ValueExists("New", "Count"));

            ini.AutoWrite = true;
            Assert.Equal(5, ini.ReadInteger("New", "Count", 5));
            // With AutoWrite, missing keys get their defaults written.
            Assert.True(ini.ReadBool("New", "On", true));
            Assert.Equal(DayOfWeek.Friday, ini.ReadEnum<DayOfWeek>("New", "Day", DayOfWeek.Friday));
            Assert.Equal("", ini.ReadString("New", "Empty", ""));
            Assert.True(ini.ReadBool("Numbers", "Bit", false));

            // Stored forms: a bool as "1", an enum by its name, and no entry for an empty string
            // default.
            Assert.Equal("5", ini.ReadString("New", "Count", ""));
            Assert.Equal("1", ini.ReadString("New", "On", ""));
            Assert.Equal("Friday", ini.ReadString("New", "Day", ""));
            Assert.False(ini.ValueExists("New", "Empty"));
            // The existing Bit=7 has been rewritten as "1" by the ReadBool above, so AutoWrite
            // also normalises values that already exist.
            Assert.Equal("1", ini.ReadString("Numbers", "Bit", ""));
            Assert.True(ini.Dirty);
        }

        [Fact]
        public void DatesTimesEnumsListsAndDictionariesRoundTrip()
        {
            // A transient IniFile has no file, so these tests touch no disk.
            IniFile ini = new IniFile(IniFileType.Transient);
            DateTime date = new DateTime(2024, 2, 29);
            // A time is a DateTime on the first possible day plus a time of day.
            DateTime time = new DateTime() + new TimeSpan(13, 45, 10);
            DateTime moment = new DateTime(2024, 2, 29, 13, 45, 10);
            var dictionary = new Dictionary<string, int> { { "one", 1 }, { "two", 2 } };

            ini.Write("When", "Date", date);
            ini.Write("When", "Time", time);
            ini.WriteObject("When", "Moment", moment);
            ini.WriteEnum<DayOfWeek>("When", "Day", DayOfWeek.Monday);
            ini.WriteList("When", "List", new List<int> { 1, 2, 3 }, ',');
            ini.WriteDictionary("When", "Dict", dictionary);

            Assert.Equal(date, ini.Read("When", "Date", new DateTime(2000, 1, 1)));
            // Each default differs from the stored value, so equality proves the value was read
            // and not defaulted.
            Assert.Equal(time, ini.Read("When", "Time", new DateTime() + TimeSpan.FromHours(1)));
            Assert.Equal(moment, ini.ReadObject("When", "Moment", new DateTime(2000, 1, 1, 1, 1, 1)));
            Assert.Equal(DayOfWeek.Monday, ini.ReadEnum<DayOfWeek>("When", "Day", DayOfWeek.Friday));
            Assert.Equal(new[] { "1", "2", "3" }, ini.ReadList("When", "List", ','));
            // The list items are stored with a space after each separator.
            Assert.Equal("1, 2, 3", ini.ReadString("When", "List", ""));
            Assert.Equal(dictionary, ini.ReadDictionary<string, int>("When", "Dict"));
            // The dictionary reads the same without a parser and with int.Parse.
            Assert.Equal(dictionary, ini.ReadDictionary<string, int>("When", "Dict", int.Parse));
            ini.WriteDictionary("When", "Names", new Dictionary<string, string> { { "a", "x" } });
            // An identity parser reads a string-to-string dictionary.
            Assert.Equal("x", ini.ReadDictionary<string, string>("When", "Names", s => s)["a"]);
        }

        [Fact]
        public void ColorRoundTrips()
        {
            IniFile ini = new IniFile(IniFileType.Transient);
            ini.Write("Look", "Back", Color.Red);

            Assert.Equal(Color.Red, ini.Read("Look", "Back", Color.Black));
            // A missing key returns the Color default.
            Assert.Equal(Color.Blue, ini.Read("Look", "Fore", Color.Blue));
        }

        [Fact]
        public void WritesCommentsAlignedAndNewKeysIntoTheirSection()
        {
            IniFile ini = new IniFile(IniFileType.Transient);
            ini.WriteString("A", "First", "1", "note");
            ini.WriteString("B", "Other", "2");
            ini.WriteString("A", "Second", "3");
            // Rewriting First without a comment keeps its "note" comment.
            ini.WriteString("A", "First", "4");
            ini.WriteComment("A", "Second", "two\nlines");

            string[] lines = ini.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // The text before the first space is compared, which leaves out the padded comments.
            // Second must have gone into section A above [B], even though B was written before it.
            Assert.Equal(new[] { "[A]", "First=4", "Second=3", "[B]", "Other=2" }, lines.Select(l => l.Split(' ')[0]));
            // Comments start at column CommentPadding.
            Assert.Equal(IniFile.CommentPadding, lines[1].IndexOf(';'));
            Assert.EndsWith(";note", lines[1]);
            // A line break in a comment is stored as the two characters backslash and n, and it is
            // read back as a real line break.
            Assert.EndsWith(@";two\nlines", lines[2]);
            Assert.Equal("two\nlines", ini.ReadComment("A", "Second"));
        }

        [Fact]
        public void SavesRenamesAndTracksDirty()
        {
            IniFile ini = Load(Sample);
            string fileName = ini.FileName;

            ini.WriteInteger("Numbers", "Int", 43);
            // A ';' inside a written value must come back as part of the value, not be cut off as
            // a comment.
            ini.WriteString("Main", "Path", "a;b");
            Assert.True(ini.Dirty);
            ini.UpdateFile();
            Assert.False(ini.Dirty);
            // A fresh IniFile on the same path proves UpdateFile wrote to disk and cleared Dirty.
            Assert.Equal(43, new IniFile(fileName).ReadInteger("Numbers", "Int", 0));
            Assert.Equal("a;b", new IniFile(fileName).ReadString("Main", "Path", ""));

            string renamed = Path.Combine(folder, "renamed.ini");
            // Rename moves the file: the old name is gone and the new file holds the current Text.
            ini.Rename(renamed);
            Assert.False(File.Exists(fileName));
            Assert.Equal(ini.Text, File.ReadAllText(renamed));
            Assert.Equal(renamed, ini.FileName);
            // Renaming to the current name leaves the content in place.
            ini.Rename(renamed);
            Assert.Equal(ini.Text, File.ReadAllText(renamed));

            ini.Dispose();
            // After Dispose the entries are gone.
            Assert.Equal(0, ini.Count);
        }

        [Fact]
        public void TransientStaysInMemoryUntilSavedUnderAName()
        {
            IniFile ini = new IniFile(IniFileType.Transient);
            ini.WriteString("A", "Key", "Value");
            // For a transient IniFile, UpdateFile leaves it transient and without a file name.
            ini.UpdateFile();
            Assert.True(ini.Transient);
            Assert.Null(ini.FileName);

            string fileName = Path.Combine(folder, "transient.ini");
            // SaveToFile gives the IniFile a name and ends the transient mode.
            ini.SaveToFile(fileName);
            Assert.False(ini.Transient);
            Assert.Equal("Value", new IniFile(fileName).ReadString("A", "Key", ""));
        }

        [Fact]
        public void ReadsAndErasesSections()
        {
            IniFile ini = Load(Sample);

            // SectionExists ignores case, but ReadSection with "numbers" comes back empty, so
            // ReadSection matches the section name exactly.
            Assert.True(ini.SectionExists("numbers"));
            Assert.False(ini.SectionExists("None"));
            Assert.Equal(new[] { "Main", "Numbers" }, ini.ReadSections().Cast<string>());
            Assert.Equal("42", ini.ReadSection("Numbers")["Int"]);
            Assert.Empty(ini.ReadSection("numbers"));
            Assert.Equal(new[] { "Name", "Path", "Raw line" }, ini.ReadSectionKeys("Main").Cast<string>());
            // The raw line shows up among the keys but adds no value, so three keys give two
            // values.
            Assert.Equal(new[] { "Swiss", "a=b" }, ini.ReadSectionValues("Main").Cast<string>());

            // DeleteKey ignores case and removes only that key.
            ini.DeleteKey("Numbers", "int");
            Assert.False(ini.ValueExists("Numbers", "Int"));
            Assert.True(ini.ValueExists("Numbers", "Long"));

            // EraseSection ignores case and leaves the other sections.
            ini.EraseSection("main");
            Assert.False(ini.SectionExists("Main"));
            Assert.True(ini.SectionExists("Numbers"));

            ini.Clear();
            Assert.Empty(ini.ReadSections());
        }

        [Fact]
        public void StructsRoundTripWithAChecksum()
        {
            IniFile ini = new IniFile(IniFileType.Transient);
            byte[] bytes = { 0x01, 0x02, 0xFF };
            ushort[] words = { 0x1234, 0xABCD };
            uint[] dwords = { 0xDEADBEEF, 1 };

            // WriteStruct returns the checksum, 0xFE for these three bytes, and stores the bytes
            // in array order as uppercase hex.
            byte checksum = ini.WriteStruct("Data", "Bytes", bytes);
            Assert.Equal(0xFE, checksum);
            Assert.Equal("0102FF", ini.ReadString("Data", "Bytes", ""));
            // ReadChecksum gets the same value from the stored text alone, without a buffer.
            Assert.Equal(checksum, ini.ReadChecksum("Data", "Bytes"));
            ini.WriteStruct("Data", "Words", words);
            ini.Write("Data", "Dwords", dwords);

            byte[] readBytes = new byte[3];
            ushort[] readWords = new ushort[2];
            // ReadStruct fills the caller's array when its size matches the stored data, and
            // returns the checksum.
            Assert.Equal(checksum, ini.ReadStruct("Data", "Bytes", ref readBytes));
            Assert.Equal(bytes, readBytes);
            Assert.Equal(ini.ReadChecksum("Data", "Words"), ini.ReadStruct("Data", "Words", ref readWords));
            Assert.Equal(words, readWords);
            // Read with a uint[2] default reads an array written through the generic Write.
            Assert.Equal(dwords, ini.Read("Data", "Dwords", new uint[2]));
        }

        [Fact]
        public void StructOfTheWrongSizeIsLeftAsItWas()
        {
            IniFile ini = new IniFile(IniFileType.Transient);
            ini.WriteStruct("Data", "Bytes", new byte[] { 1, 2, 3 });

            byte[] tooShort = { 9, 9 };
            // A two-byte buffer for three stored bytes makes ReadStruct return 0 and leave the
            // buffer unchanged.
            Assert.Equal(0, ini.ReadStruct("Data", "Bytes", ref tooShort));
            Assert.Equal(new byte[] { 9, 9 }, tooShort);
        }

        [Fact]
        public void EncryptedValuesAreStoredAsHex()
        {
            IniFile ini = new IniFile(IniFileType.Transient);
            SaltAndKeys keys = new SaltAndKeys(4711, 52845, 22719);

            ini.WriteEncryptedString("Secret", "Password", "open sesame", keys);

            string stored = ini.ReadString("Secret", "Password", "");
            // The 11 characters of "open sesame" become 22 uppercase hex digits, two per
            // character.
            Assert.Matches("^[0-9A-F]{22}$", stored);
            Assert.Equal("open sesame", ini.ReadEncryptedString("Secret", "Password", "", keys));
            // A missing key returns the given default unchanged.
            Assert.Equal("none", ini.ReadEncryptedString("Secret", "Missing", "none", keys));
        }

        [Fact]
        public void BagShowsEveryLineAndSavesGridEdits()
        {
            IniFile ini = Load(Sample);

            using (PropertyGrid grid = new PropertyGrid())
            {
                grid.SelectedObject = ini.Bag;
                // The property is found by DisplayName because its descriptor name is the
                // "[Main]Name" key.
                PropertyDescriptor name = TypeDescriptor.GetProperties(grid.SelectedObject).Cast<PropertyDescriptor>().Single(p => p.DisplayName == "Name");
                // The grid shows as many properties as the IniFile counts entries.
                Assert.Equal(ini.Count, TypeDescriptor.GetProperties(grid.SelectedObject).Count);
                Assert.Equal("Main", name.Category);
                // The category is the section, and the description is the comment after the value.
                Assert.Equal("the name", name.Description);
                Assert.Equal("Swiss", name.GetValue(grid.SelectedObject));

                // Setting a value through the descriptor, as the grid does, stores it and keeps
                // the comment. A new IniFile on the same file sees it at once.
                name.SetValue(grid.SelectedObject, "Knife");
                Assert.Equal("Knife", ini.ReadString("Main", "Name", ""));
                Assert.Equal("the name", ini.ReadComment("Main", "Name"));
                Assert.Equal("Knife", new IniFile(ini.FileName).ReadString("Main", "Name", ""));

                // Setting null stores an empty value: after the grid is gone the file gives ""
                // rather than the default "none".
                name.SetValue(grid.SelectedObject, null);
            }

            Assert.Equal("", new IniFile(ini.FileName).ReadString("Main", "Name", "none"));
        }

        [Fact]
        public void ApplicationFoldersAndNames()
        {
            string title = IniFile.AppTitle;
            // A plain test run is not a public install, so AppData sits under the user's
            // ApplicationData.
            Assert.False(IniFile.PublicInstall);
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), title), IniFile.AppData);
            // Each application folder ends in the title and must exist.
            foreach (string folder in new[] { IniFile.AppData, IniFile.AppLocalData, IniFile.AppDoc, IniFile.AppCommonDoc, IniFile.AppUserDoc, IniFile.AppCommonData, IniFile.AppUserData })
            {
                Assert.Equal(title, Path.GetFileName(folder));
                Assert.True(Directory.Exists(folder));
            }
            Assert.True(File.Exists(Path.Combine(IniFile.AppDir, IniFile.AppExe)));
            Assert.Equal(title + ".ini", IniFile.AppIni);
            Assert.StartsWith(@"SOFTWARE\", IniFile.AppRegKey);
            Assert.EndsWith(@"\" + title, IniFile.AppRegKey);
            // The version has the form "v1.2 Build 3".
            Assert.Matches(@"^v\d+\.\d+ Build \d+$", IniFile.AppVersion);
            // Both overloads of AdjustCaption replace "[appname]" with the title: one returns the
            // result, the other changes the string passed by ref.
            Assert.Equal($"About {title}", IniFile.AdjustCaption("About [appname]"));
            string caption = "[appname] settings";
            IniFile.AdjustCaption(ref caption);
            Assert.Equal($"{title} settings", caption);
        }

        [Fact]
        public void PublicInstallComesFromTheInstallerEntryOfTheExecutable()
        {
            string exe = Application.ExecutablePath;
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(exe);
            // The installer entry is built from the executable's own product version and name. Its
            // uninstall GUID is the 16-byte MD5 hash of that version string.
            string version = $"{info.ProductMajorPart}.{info.ProductMinorPart}.{info.ProductBuildPart}";
            Guid guid = new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(version)));
            string product = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\SwissTest";
            // Writing under HKEY_LOCAL_MACHINE needs rights to change that registry hive.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(product + @"\InstallProperties"))
            {
                key.SetValue("DisplayName", info.ProductName);
                key.SetValue("DisplayVersion", version);
                key.SetValue("UninstallString", $"MsiExec.exe /X{{{guid.ToString().ToUpper()}}}");
            }
            string directory = Environment.CurrentDirectory;
            // A new AppDomain has its own copy of IniFile's static fields. PublicInstall is
            // therefore worked out there with the entry in place, instead of reusing a value held
            // in this domain.
            AppDomain domain = AppDomain.CreateDomain("Installed", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                Environment.CurrentDirectory = folder;
                domain.DoCallBack(ReadPublicInstall);
                Assert.True((bool)domain.GetData("PublicInstall"));
                // For a public install, AppData must sit directly under CommonApplicationData.
                Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.GetDirectoryName((string)domain.GetData("AppData")));
            }
            finally
            {
                // The finally block restores the directory, unloads the domain and removes the
                // registry entry even when an assertion fails.
                Environment.CurrentDirectory = directory;
                AppDomain.Unload(domain);
                Registry.LocalMachine.DeleteSubKeyTree(product);
            }
        }

        /// <summary>
        /// Runs inside the other domain. A callback returns nothing, so the values go back to the
        /// test through the domain's SetData and GetData.
        /// </summary>
        private static void ReadPublicInstall()
        {
            AppDomain.CurrentDomain.SetData("PublicInstall", IniFile.PublicInstall);
            AppDomain.CurrentDomain.SetData("AppData", IniFile.AppData);
        }

        [Fact]
        public void TestStatusListsMarkedOrUnmarkedMethods()
        {
            TextWriter console = Console.Out;
            StringWriter tested = new StringWriter();
            StringWriter untested = new StringWriter();
            try
            {
                // Console.Out is swapped to capture each TestStatus call's output separately. The
                // finally block puts the real writer back for later tests.
                Console.SetOut(tested);
                new IniFile(IniFileType.Transient).TestStatus(true);
                Console.SetOut(untested);
                new IniFile(IniFileType.Transient).TestStatus(false);
            }
            finally
            {
                Console.SetOut(console);
            }

            // TestStatus(true) must list only methods shown as tested, and TestStatus(false) only
            // ones shown as untested.
            Assert.Contains("IniFile.ReadString()=tested", tested.ToString());
            Assert.DoesNotContain("=untested", tested.ToString());
            Assert.Contains("IniFile.ReadChecksum()=untested", untested.ToString());
            Assert.DoesNotContain("=tested", untested.ToString());
        }
    }
}
