using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data.Services.Client;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft;

namespace Swiss
{
    /// <summary>
    /// Reimplements IDisposable explicitly (see Dispose below), so disposing through the interface,
    /// as the using block in Execute does, still ends in the overridden Dispose(bool).
    /// </summary>
    public class MsTranslationDlg : Form, IDisposable
    {
        #region Constructors

        // The program's .config can point the dialog at another service through the appSettings
        // entry TranslatorServiceRoot.
        private static Uri serviceRootUri = new Uri(ConfigurationManager.AppSettings["TranslatorServiceRoot"] ?? "https://api.datamarket.azure.com/Bing/MicrosoftTranslator/");

        /// <summary>
        /// Order matters: InitializeComponent creates languageSelector before AddLocales fills it,
        /// and AvailableLanguages must be filled before AddLocales reads it. The floating edit box
        /// is built here but gets no parent until the form is first shown.
        /// </summary>
        public MsTranslationDlg()
        {
            InitializeComponent();

            #region Account Key

            // Without an assigned key, the language list is left empty rather than fetched, and a
            // DummyAccountKey is installed afterwards.
            SetAvailableLanguages();
            // Once installed, AccountKey is no longer null, so dialogs built later, and the
            // TranslatedLanguages getter, go past the null check in SetAvailableLanguages and
            // query the service with this key.
            if ( AccountKey == null )
            {
                AccountKey = new DummyAccountKey();
            }

            #endregion Account Key

            #region Edit Box

            // The box's Tag holds the ListViewSubItem being edited; HandleEndOfEdit writes the
            // text back only while Tag is set.
            textBox = new TextBox();
            textBox.Hide();
            textBox.AcceptsReturn = true;
            textBox.AcceptsTab = true;
            // Leaving the box, as by clicking elsewhere, commits the edit just like Enter.
            textBox.Leave += textBox_Leave;
            textBox.KeyPress += textBox_KeyPress;
            textBox.KeyDown += textBox_KeyDown;
            textBox.KeyUp += textBox_KeyUp;

            #endregion Edit Box

            AddLocales();
        }

        /// <summary>
        /// Base for the object whose texts are translated. The dialog reflects over the runtime
        /// type, so the public string members of a derived class are what get listed, saved and
        /// restored, matched to resource entries by name.
        /// </summary>
        public class Translations
        {
            #region Constructors

            public Translations()
            {
            }

            #endregion Constructors

            #region Properties

            /// <summary>
            /// Internal, so the public-only GetProperties calls in InitialTranslation and
            /// LoadTranslation skip both culture properties; they are never listed or written to a
            /// resource file.
            /// </summary>
            internal CultureInfo CurrentCultureInfo { get; set; }

            internal RegionInfo CurrentRegionInfo { get; set; }

            #endregion Properties

            #region Methods

            /// <summary>
            /// Sets a control's Text and returns how much its bounds changed, as a rectangle of
            /// differences rather than a position. Example: an auto-sized label at (10,20) growing
            /// from 40x13 to 65x13 yields (0,0,25,0).
            /// </summary>
            public Rectangle SetText(Control c, string text)
            {
                Rectangle bounds = ( Rectangle ) c.GetType().GetProperty("Bounds").GetValue(c, null);
                c.GetType().GetProperty("Text").SetValue(c, text, null);
                Rectangle newBounds = ( Rectangle ) c.GetType().GetProperty("Bounds").GetValue(c, null);

                return new Rectangle(
                    newBounds.Left - bounds.Left, newBounds.Top - bounds.Top,
                    newBounds.Width - bounds.Width, newBounds.Height - bounds.Height);
            }

            /// <summary>
            /// Applies one resource entry by name: a public property of that name is tried first,
            /// then a public field, and a name matching neither is only logged. Exceptions thrown
            /// by a property setter arrive wrapped in TargetInvocationException and are logged,
            /// leaving the old value.
            /// </summary>
            internal void TranslateMember(string Key, string Value)
            {
                PropertyInfo pi = this.GetType().GetProperty(Key);
                if (pi != null)
                {
                    try
                    {
                        pi.SetValue(this, Value, null);
                    }
                    catch (TargetInvocationException)
                    {
                        Debug.Print("Error Setting Translation '{0}' for '{1}'.", Value, pi.Name);
                    }
                }
                else
                {
                    FieldInfo fi = this.GetType().GetField(Key);
                    if (fi != null)
                    {
                        fi.SetValue(this, Value);
                    }
                    else
                    {
                        Debug.WriteLine(string.Format("Translation property or field not found: {0}", Key));
                    }
                }
            }

            #endregion Methods
        }
        /// <summary>
        /// Translation must be assigned before SetLanguage, because selecting the matching combo
        /// item raises SelectedIndexChanged, which already calls LoadTranslation on it. The
        /// explicit LoadTranslation that follows still loads the view when no combo item matches,
        /// such as when the service list is empty.
        /// </summary>
        public MsTranslationDlg(Translations Translation, string TranslateTo)
            : this()
        {
            this.Translation = Translation;
            SetLanguage(TranslateTo);
            LoadTranslation(TranslateTo);
            // UseLanguageCode starts as the requested code until the Use button picks another.
            UseLanguageCode = ActiveLanguage;
            // A tag the framework does not know, which the service may still list, leaves no
            // culture set.
            try
            {
                Translation.CurrentCultureInfo = CultureInfo.GetCultureInfoByIetfLanguageTag(TranslateTo);
            }
            catch ( CultureNotFoundException )
            {
                Translation.CurrentCultureInfo = null;
            }
            // RegionInfo needs a specific culture: 'de-CH' yields Switzerland, while a neutral
            // 'de' or a missing culture (null, so the comparison is false) leaves
            // CurrentRegionInfo unchanged.
            if ( Translation.CurrentCultureInfo?.IsNeutralCulture == false )
            {
                Translation.CurrentRegionInfo = new RegionInfo(Translation.CurrentCultureInfo.LCID);
            }
        }

        #endregion Constructors
        #region Fields

        /// <summary>
        /// Owns only the context menu, which is created with it; Dispose(bool) releases it.
        /// </summary>
        private IContainer components = null;

        private TextBox textBox;
        private Button CancelBtn;
        private Button OKBtn;
        private ComboBox languageSelector;
        /// <summary>
        /// Column 0 holds the member name (also the item key used by IndexOfKey), column 1 the
        /// English text and column 2 the translation; every SubItems[1] and SubItems[2] access
        /// relies on this order.
        /// </summary>
        private ListView TranslationView;
        private ColumnHeader idHeader;
        private ColumnHeader fromHeader;
        private ColumnHeader toHeader;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem proposeTranslationToolStripMenuItem;
        private ToolStripMenuItem proposeAllToolStripMenuItem;
        private Button UseBtn;
        private Label label1;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem cancelToolStripMenuItem;
        /// <summary>
        /// Shown as Clear Translations in the context menu.
        /// </summary>
        private ToolStripMenuItem toolStripMenuItem1;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Shared by all dialogs; its Key is passed as both user name and password to the
        /// translator service.
        /// </summary>
        public static IAccountKey AccountKey { get; set; }
        /// <summary>
        /// Maps each code the service lists to the display name of the neutral culture with that
        /// two-letter code, or to the code itself. Refilled in place by SetAvailableLanguages.
        /// </summary>
        public static Dictionary<string, string> AvailableLanguages { get; private set; }

        /// <summary>
        /// Named after ProductName, or after the folder holding the executable when that is empty.
        /// Each read creates the folder if it is missing, so callers can write into it directly.
        /// </summary>
        public static string ResourcePath
        {
            get
            {
                string AppDataBase = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string AppDirName = Application.ProductName;
                if ( string.IsNullOrEmpty(AppDirName) )
                {
                    string[] pathSegments = Path.GetDirectoryName(Application.ExecutablePath).Split(Path.DirectorySeparatorChar);
                    AppDirName = Path.ChangeExtension(pathSegments[pathSegments.Length - 1], "");
                }

                string ResourcePath = Path.Combine(AppDataBase, AppDirName);
                if ( !Directory.Exists(ResourcePath) )
                {
                    Directory.CreateDirectory(ResourcePath);
                }
                return ResourcePath;
            }
        }

        /// <summary>
        /// Lists the languages that already have a resource file, keyed by code and valued with the
        /// service's display name or, for codes the service does not list, the code itself. The
        /// 'en' file written by InitialTranslation is included.
        /// </summary>
        public static Dictionary<string, string> TranslatedLanguages
        {
            get
            {
                if ( AvailableLanguages == null || AvailableLanguages.Count == 0 )
                {
                    SetAvailableLanguages();
                }

                var TranslatedLanguages = new Dictionary<string, string>();

                // On Windows a wildcard ending in a three-letter extension can also match longer
                // extensions such as '.resources', so the extension is checked again below.
                foreach ( string localizationResourceFile in Directory.EnumerateFiles(ResourcePath, string.Format(CultureInfo.InvariantCulture, "{0}.{1}.resource", Path.GetFileNameWithoutExtension(Application.ExecutablePath), "*")) )
                {
                    if ( Path.GetExtension(localizationResourceFile).Equals(".resource", StringComparison.OrdinalIgnoreCase) )
                    {
                        // Strips the executable name: 'app.de-CH.resource' gives 'app.de-CH' and
                        // then 'de-CH'.
                        string Key = Path.GetFileNameWithoutExtension(localizationResourceFile).Replace(Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".", "");
                        if ( AvailableLanguages.ContainsKey(Key) )
                        {
                            TranslatedLanguages.Add(Key, AvailableLanguages[Key]);
                        }
                        else
                        {
                            TranslatedLanguages.Add(Key, Key);
                        }
                    }
                }
                return TranslatedLanguages;
            }
        }

        /// <summary>
        /// Set by the two-argument constructor and by the Use button; static, so it outlives the
        /// dialog.
        /// </summary>
        public static string UseLanguageCode { get; set; }

        /// <summary>
        /// True when the service lists either the full code or its part before the first hyphen:
        /// 'pt-BR' counts as supported if 'pt-BR' or 'pt' is listed.
        /// </summary>
        private bool IsActiveLanguageSupported
        {
            get
            {
                string NeutralLanguage = ActiveLanguage;
                if ( NeutralLanguage.Contains('-') )
                {
                    NeutralLanguage = NeutralLanguage.Remove(NeutralLanguage.IndexOf('-'));
                }
                return (AvailableLanguages.ContainsKey(ActiveLanguage) || AvailableLanguages.ContainsKey(NeutralLanguage));
            }
        }

        private string ActiveLanguage { get; set; }

        /// <summary>
        /// Returns a code, not a display name: the full code if listed, else its neutral part, else
        /// an empty string. Example: 'de-AT' with only 'de' listed gives 'de'.
        /// </summary>
        private string ActiveLanguageName
        {
            get
            {
                string NeutralLanguage = ActiveLanguage;
                if ( NeutralLanguage.Contains('-') )
                {
                    NeutralLanguage = NeutralLanguage.Remove(NeutralLanguage.IndexOf('-'));
                }
                if ( AvailableLanguages.ContainsKey(ActiveLanguage) )
                {
                    return ActiveLanguage;
                }
                else if ( AvailableLanguages.ContainsKey(NeutralLanguage) )
                {
                    return NeutralLanguage;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// The object whose members LoadTranslation lists; the dialog only reads its texts.
        /// </summary>
        private Translations Translation { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Execute the Dialog/Form.
        /// </summary>
        /// <param name="Translations">The translation instance to work with.</param>
        /// <param name="TranslateTo">Language to translate to in culture name format.</param>
        /// <returns>True on success, False on cancel.</returns>
        public static bool Execute( Translations Translations, string TranslateTo)
        {
            // The dialog never changes the object's texts; on OK the edits go to the active
            // language's file, which differs from TranslateTo if another language was picked, and
            // Translate can read that file back. Cancel or closing the window returns false and
            // writes nothing.
            using ( var TranslationDialog = new MsTranslationDlg(Translations, TranslateTo) )
            {
                if ( TranslationDialog.ShowDialog() == DialogResult.OK )
                {
                    TranslationDialog.SaveTranslation(TranslationDialog.ActiveLanguage);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Create the default (English) resource file if it does not exist yet.
        /// </summary>
        /// <param name="Translations">The translation instance to work with.</param>
        public static void InitialTranslation(Translations Translations)
        {
            // Writes the 'en' file only when none exists, so members added later never reach an
            // existing file. Unlike LoadTranslation, every public field and property is written,
            // with or without a Description, as its ToString text; null members are skipped.
            if ( Translations != null )
            {
                string defaultResourceFileName = Path.Combine(ResourcePath, string.Format(CultureInfo.InvariantCulture,
                      "{0}.{1}.resource", Path.GetFileNameWithoutExtension(Application.ExecutablePath), "en"));
                if ( !File.Exists(defaultResourceFileName) )
                {
                    Debug.WriteLine("Creating initial translation: " + defaultResourceFileName);
                    // ResourceWriter puts the resources on disk only when Close runs at the end.
                    ResourceWriter rsxw = new ResourceWriter(defaultResourceFileName);
                    for ( int i = 0; i < Translations.GetType().GetFields().Length; i++ )
                    {
                        FieldInfo fi = Translations.GetType().GetFields()[i];
                        if ( fi.GetValue(Translations) != null )
                        {
                            rsxw.AddResource(fi.Name, fi.GetValue(Translations).ToString());
                        }
                        else
                        {
                            Debug.WriteLine(string.Format("Field {0} is null", fi.Name));
                        }
                    }
                    for ( int i = 0; i < Translations.GetType().GetProperties().Length; i++ )
                    {
                        PropertyInfo pi = Translations.GetType().GetProperties()[i];
                        if ( pi.GetValue(Translations, null) != null )
                        {
                            rsxw.AddResource(pi.Name, pi.GetValue(Translations, null).ToString());
                        }
                        else
                        {
                            Debug.WriteLine(string.Format("Property {0} is null", pi.Name));
                        }
                    }
                    rsxw.Close();
                }
            }
        }

        /// <summary>
        /// Returns false and leaves f untouched when no file exists for the code; otherwise hands
        /// every entry to TranslateMember. Values are cast to string, which holds for files written
        /// by this class. Example: Translate("de", t) reads &lt;ResourcePath&gt;\app.de.resource
        /// for an executable app.exe.
        /// </summary>
        public static bool Translate(string TranslatingTo, Translations f)
        {
            string resourceFileName = GetResourceFileName(TranslatingTo);

            if ( File.Exists(resourceFileName) )
            {
                using ( ResourceReader reader = new ResourceReader(resourceFileName) )
                {
                    System.Collections.IDictionaryEnumerator enumerator = reader.GetEnumerator();

                    while ( enumerator.MoveNext() )
                    {
                        string Key = ( string ) enumerator.Key;
                        f.TranslateMember(Key, ( string ) enumerator.Value);
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// base.Dispose() is Component.Dispose, which calls the Dispose(bool) override with true.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Example: app.exe and 'fr' give &lt;ResourcePath&gt;\app.fr.resource; the code is used
        /// verbatim, so 'fr' and 'fr-FR' are separate files.
        /// </summary>
        private static string GetResourceFileName(string TranslateTo)
        {
            return Path.Combine(
                ResourcePath,
                string.Format(CultureInfo.InvariantCulture, "{0}.{1}.resource",
                Path.GetFileNameWithoutExtension(Application.ExecutablePath),
                TranslateTo));
        }

        /// <summary>
        /// Clears the existing dictionary rather than replacing it, so held references see the new
        /// contents. The query runs synchronously and its failures are not caught here, so they
        /// reach the constructor or the TranslatedLanguages getter.
        /// </summary>
        private static void SetAvailableLanguages()
        {
            if ( AvailableLanguages == null )
            {
                AvailableLanguages = new Dictionary<string, string>();
            }
            else
            {
                AvailableLanguages.Clear();
            }
            // Without an assigned key the list stays empty.
            if ( AccountKey == null ) return;
            TranslatorContainer client = new TranslatorContainer(serviceRootUri);
            client.Credentials = new NetworkCredential(AccountKey.Key, AccountKey.Key);
            DataServiceQuery<Language> languagesForTranslateQuery = client.GetLanguagesForTranslation();
            Language[] languages = languagesForTranslateQuery.Execute().ToArray();
            CultureInfo[] infos = CultureInfo.GetCultures(CultureTypes.NeutralCultures);
            foreach ( Language OneLanguage in languages )
            {
                bool found = false;
                foreach ( CultureInfo info in infos )
                {
                    // Exact, case-sensitive match against two-letter names, first hit wins; a code
                    // with a region part, like 'xx-YY', never equals a two-letter name and falls
                    // through to the code itself.
                    if ( info.TwoLetterISOLanguageName.Equals(OneLanguage.Code) )
                    {
                        AvailableLanguages.Add(OneLanguage.Code, info.DisplayName);
                        found = true;
                        break;
                    }
                }
                if ( !found )
                {
                    AvailableLanguages.Add(OneLanguage.Code, OneLanguage.Code);
                }
            }
        }

        /// <summary>
        /// Each item shows the display name and carries the code; Sorted orders by the shown text,
        /// including items already added.
        /// </summary>
        private void AddLocales()
        {
            languageSelector.Items.Clear();
            foreach ( KeyValuePair<string, string> cultureInfo in AvailableLanguages )
            {
                languageSelector.Items.Add(new LanguageComboBoxItem(cultureInfo.Value, cultureInfo.Key));
            }
            languageSelector.Sorted = true;
        }

        /// <summary>
        /// The member name is both item key and text, so IndexOfKey finds it later; column 2 starts
        /// empty. Groups are looked up by name and created on first use, so members sharing a
        /// Description share a group. Returns the new item's index.
        /// </summary>
        private int AddTranslationItem(string Key, string Value, string Group)
        {
            ListViewItem lvi = TranslationView.Items.Add(Key, Key, -1);
            lvi.SubItems.Add(Value);
            lvi.SubItems.Add(string.Empty);

            if ( TranslationView.Groups[Group] == null )
            {
                TranslationView.Groups.Add(Group, Group);
            }
            lvi.Group = TranslationView.Groups[Group];

            return lvi.Index;
        }

        /// <summary>
        /// Compares {d} placeholders (single digit only) between original and translation. Red:
        /// counts differ, e.g. '{0} files' against an empty translation, 1 versus 0. Orange: counts
        /// equal but some original placeholder has no identical one; 'Copy {0} to {1}' against
        /// 'Kopiere {0} nach {0}' leaves marks at 1. Otherwise the normal window colour, which also
        /// covers two texts without placeholders.
        /// </summary>
        private void CheckItem(ListViewItem lvi)
        {
            if ( Regex.Matches(lvi.SubItems[2].Text, @"{(\d)}").Count != Regex.Matches(lvi.SubItems[1].Text, @"{(\d)}").Count )
            {
                lvi.BackColor = Color.Red;
                TranslationView.SelectedItems.Clear();
            }
            else
            {
                int marks = Regex.Matches(lvi.SubItems[1].Text, @"{(\d)}").Count;
                foreach ( Match m1 in Regex.Matches(lvi.SubItems[1].Text, @"{(\d)}") )
                {
                    foreach ( Match m2 in Regex.Matches(lvi.SubItems[2].Text, @"{(\d)}") )
                    {
                        if ( m1.Value.Equals(m2.Value) )
                        {
                            marks = marks - 1;
                            break;
                        }
                    }
                }
                if ( marks == 0 )
                {
                    lvi.BackColor = SystemColors.Window;
                }
                else
                {
                    lvi.BackColor = Color.Orange;
                    TranslationView.SelectedItems.Clear();
                }
            }
        }

        /// <summary>
        /// Recolours every row; run after loading and after each committed edit.
        /// </summary>
        private void CheckItems()
        {
            foreach ( ListViewItem lvi in TranslationView.Items )
            {
                CheckItem(lvi);
            }
            TranslationView.Update();
        }

        /// <summary>
        /// Empties column 2 only; colours are not rechecked and nothing is saved until OK.
        /// </summary>
        private void clearTranslationsMenuItem_Click(object sender, EventArgs e)
        {
            foreach ( ListViewItem lvi in TranslationView.Items )
            {
                if ( lvi.SubItems.Count == 3 )
                {
                    lvi.SubItems[2].Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Both propose items are enabled only when the service lists the active language; with no
        /// row selected their Enabled state stays as last set.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            if ( TranslationView.SelectedItems.Count != 0 )
            {
                proposeAllToolStripMenuItem.Enabled = IsActiveLanguageSupported;
                proposeTranslationToolStripMenuItem.Enabled = IsActiveLanguageSupported;
            }
        }

        /// <summary>
        /// Shared end of editing for Enter, Escape and leaving the box. With Tag set, the text goes
        /// to the sub-item and all rows are rechecked; Escape clears Tag first so nothing is
        /// written.
        /// </summary>
        private void HandleEndOfEdit()
        {
            if ( textBox.Tag != null )
            {
                ((ListViewItem.ListViewSubItem) textBox.Tag).Text = textBox.Text;
                CheckItems();
                // Cleared before hiding, since hiding the box or focusing the view can raise Leave
                // and re-enter this method; with Tag already null that pass writes nothing.
                textBox.Tag = null;
            }
            if ( textBox.Visible )
            {
                textBox.Hide();
            }
            TranslationView.Focus();
        }

        /// <summary>
        /// Reloads the view for the chosen code, dropping unsaved edits in column 2, and lets the
        /// Use button record it. Also fires when SetLanguage selects an item.
        /// </summary>
        private void languageSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadTranslation(((LanguageComboBoxItem) languageSelector.SelectedItem).Value);
            UseBtn.Enabled = true;
        }

        /// <summary>
        /// Rebuilds the view in three passes. First, only public fields and properties carrying a
        /// DescriptionAttribute are listed, grouped under its text, with their current value as the
        /// original. Then the 'en' file overwrites column 1 and the language's file fills column 2,
        /// both by key. A key not on the object gets a row in group 'None'; from the 'en' file its
        /// '**Error**' text is at once replaced by the value, from the language file it stays in
        /// column 1. Without an 'en' file, column 1 keeps the object's values.
        /// </summary>
        private void LoadTranslation(string TranslatingTo)
        {
            string resourceFileName = string.Empty;
            // Execute saves under the code this holds last.
            ActiveLanguage = TranslatingTo;

            TranslationView.Items.Clear();
            TranslationView.Groups.Clear();
            for ( int i = 0; i < Translation.GetType().GetFields().Length; i++ )
            {
                FieldInfo fi = Translation.GetType().GetFields()[i];
                string GroupName = "None";
                DescriptionAttribute[] descriptions = ( DescriptionAttribute[] ) fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if ( descriptions.Length > 0 )
                {
                    GroupName = descriptions[0].Description;
                }
                else
                {
                    continue;
                }
                string Key = fi.Name;
                string Value = fi.GetValue(Translation)?.ToString();
                AddTranslationItem(Key, Value, GroupName);
            }
            for ( int i = 0; i < Translation.GetType().GetProperties().Length; i++ )
            {
                PropertyInfo pi = Translation.GetType().GetProperties()[i];
                string GroupName = "None";
                DescriptionAttribute[] descriptions = ( DescriptionAttribute[] ) pi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if ( descriptions.Length > 0 )
                {
                    GroupName = descriptions[0].Description;
                }
                else
                {
                    continue;
                }
                string Key = pi.Name;
                string Value = pi.GetValue(Translation, null)?.ToString();
                AddTranslationItem(Key, Value, GroupName);
            }

            resourceFileName = GetResourceFileName("en");
            if ( File.Exists(resourceFileName) )
            {
                Debug.WriteLine("Loading default translation: " + resourceFileName);
                ResourceReader reader = new ResourceReader(resourceFileName);
                System.Collections.IDictionaryEnumerator enumerator = reader.GetEnumerator();

                while ( enumerator.MoveNext() )
                {
                    string Key = ( string ) enumerator.Key;
                    string Value = ( string ) enumerator.Value;

                    string GroupName = "None";
                    int index = TranslationView.Items.IndexOfKey(Key);
                    if ( index == -1 )
                    {
                        index = AddTranslationItem(Key, "**Error**", GroupName);
                    }
                    TranslationView.Items[index].SubItems[1].Text = Value;
                }
                reader.Close();
            }
            else
            {
                Debug.WriteLine("Missing translation: " + resourceFileName);
            }
            TranslationView.Update();
            resourceFileName = GetResourceFileName(ActiveLanguage);
            if ( File.Exists(resourceFileName) )
            {
                Debug.WriteLine("Loading requested translation: " + resourceFileName);
                ResourceReader reader = new ResourceReader(resourceFileName);
                System.Collections.IDictionaryEnumerator enumerator = reader.GetEnumerator();

                while ( enumerator.MoveNext() )
                {
                    string Key = ( string ) enumerator.Key;
                    string Value = ( string ) enumerator.Value;

                    string GroupName = "None";
                    int index = TranslationView.Items.IndexOfKey(Key);
                    if ( index == -1 )
                    {
                        index = AddTranslationItem(Key, "**Error**", GroupName);
                    }
                    TranslationView.Items[index].SubItems[2].Text = Value;
                }
                reader.Close();
            }
            else
            {
                Debug.WriteLine("Missing translation: " + resourceFileName);
            }
            // -2 autosizes the key column.
            TranslationView.Columns[0].Width = -2;
            CheckItems();
        }

        /// <summary>
        /// Refuses every close, OK and Cancel included, while the edit box is visible, so an open
        /// edit must be ended first.
        /// </summary>
        private void MsTranslationDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            Debug.Print("FormClosing");
            e.Cancel = this.textBox.Visible;
        }

        /// <summary>
        /// Asks the service only for rows whose translation is empty, one synchronous call per row.
        /// </summary>
        private void proposeAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach ( ListViewItem lvi in TranslationView.Items )
            {
                if ( lvi.SubItems.Count == 3 && string.IsNullOrEmpty(lvi.SubItems[2].Text) )
                {
                    TranslateItem(lvi);
                }
            }
        }

        /// <summary>
        /// Translates the single selected row, replacing what it holds.
        /// </summary>
        private void proposeTranslationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if ( TranslationView.SelectedItems.Count != 0 )
            {
                TranslateItem(TranslationView.SelectedItems[0]);
            }
        }

        /// <summary>
        /// Overwrites the file with one entry per row, key to column 2 text. Empty cells are saved
        /// as empty strings, so Translate later sets those members to an empty string.
        /// </summary>
        private void SaveTranslation(string TranslateTo)
        {
            ActiveLanguage = TranslateTo;
            string fileName = GetResourceFileName(TranslateTo);
            Debug.WriteLine("Saving translation: " + fileName);
            ResourceWriter rsxw = new ResourceWriter(fileName);
            foreach ( ListViewItem lvi in TranslationView.Items )
            {
                rsxw.AddResource(lvi.Text, lvi.SubItems[2].Text);
            }
            rsxw.Close();
        }

        /// <summary>
        /// Selects the combo item whose code equals TranslateTo exactly and describes service
        /// support in the label; with no such item the label stays 'none' and the selection is
        /// unchanged.
        /// </summary>
        private void SetLanguage(string TranslateTo)
        {
            ActiveLanguage = TranslateTo;
            label1.Text = "none";
            foreach ( LanguageComboBoxItem item in languageSelector.Items )
            {
                if ( item.Value.Equals(ActiveLanguage) )
                {
                    languageSelector.SelectedItem = item;
                    if ( IsActiveLanguageSupported )
                        label1.Text = item.Value + " | Microsoft Translate available for: " + ActiveLanguageName;
                    else
                        label1.Text = item.Value + " | Microsoft Translate unavailable";
                    break;
                }
            }
        }

        /// <summary>
        /// Asks the service for an English-to-target translation of one text, using the target's
        /// part before any hyphen ('pt-BR' becomes 'pt'). Any failure, or an empty answer, returns
        /// the input unchanged, so the English text lands in column 2.
        /// </summary>
        private string Suggest(string TranslatingTo, string value)
        {
            string result = value;

            TranslatorContainer client = new TranslatorContainer(serviceRootUri);
            client.Credentials = new NetworkCredential(AccountKey.Key, AccountKey.Key);
            string translatingTo = TranslatingTo.IndexOf('-') == -1 ? TranslatingTo : TranslatingTo.Substring(0, TranslatingTo.IndexOf('-'));
            string translatingFrom = "en";

            try
            {
                List<Microsoft.Translation> list = client.Translate(value, translatingTo, translatingFrom).Execute().ToList();
                if ( list.Count > 0 )
                {
                    result = list.First().Text;
                }
            }

            catch
            {
            }

            return result;
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Acts on key release: Enter commits the edit, Escape drops it by clearing Tag before
        /// HandleEndOfEdit.
        /// </summary>
        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            switch ( e.KeyCode )
            {
                case Keys.Enter:
                    HandleEndOfEdit();
                    e.Handled = true;
                    break;

                case Keys.Escape:
                    textBox.Tag = null;
                    HandleEndOfEdit();
                    e.Handled = true;
                    break;
            }
        }

        private void textBox_Leave(object sender, EventArgs e)
        {
            HandleEndOfEdit();
        }

        /// <summary>
        /// Rows built by AddTranslationItem always have three sub-items. The suggestion replaces
        /// any existing translation, column 2 is resized to its longest entry (-1), and only this
        /// row is rechecked.
        /// </summary>
        private void TranslateItem(ListViewItem lvi)
        {
            if ( lvi != null )
            {
                if ( lvi.SubItems.Count == 3 )
                {
                    lvi.SubItems[2].Text = Suggest(ActiveLanguage, lvi.SubItems[1].Text);
                    TranslationView.Columns[2].Width = -1;
                    CheckItem(lvi);
                    TranslationView.Update();
                }
            }
        }

        /// <summary>
        /// Parenting the box to the list view makes the column-based Location set by the editing
        /// handlers relative to the view's client area.
        /// </summary>
        private void TranslationDlg_Shown(object sender, EventArgs e)
        {
            textBox.Parent = TranslationView;
        }

        /// <summary>
        /// F2 opens the editor over column 2 of the focused row. The loop leaves preSubItemWidths
        /// at the last column's left edge and scanSubItemWidth at its right edge: widths 60, 190,
        /// 143 give a box at x 250, 143 wide.
        /// </summary>
        private void TranslationView_KeyUp(object sender, KeyEventArgs e)
        {
            ListView view = ( sender as ListView );
            switch ( e.KeyCode )
            {
                case Keys.F2:
                    ListViewItem selectedItem = view.FocusedItem;
                    if ( selectedItem == null )
                    {
                        return;
                    }
                    selectedItem.Selected = true;
                    int preSubItemWidths = 0;
                    int scanSubItemWidth = view.Columns[0].Width;
                    for ( int col = 1; col < view.Columns.Count; col++ )
                    {
                        preSubItemWidths = scanSubItemWidth;
                        scanSubItemWidth += view.Columns[col].Width;
                    }
                    textBox.Size = new Size(scanSubItemWidth - preSubItemWidths, selectedItem.Bounds.Bottom - selectedItem.Bounds.Top);
                    textBox.Location = new Point(preSubItemWidths, selectedItem.Bounds.Y);
                    textBox.Tag = selectedItem.SubItems[2];
                    textBox.Text = selectedItem.SubItems[2].Text;
                    textBox.Show();
                    textBox.SelectAll();
                    textBox.Focus();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Opens the editor only when the double-click lands in column 2. Each pass tests whether x
        /// lies strictly between the current column's edges before moving on. Widths 60, 190, 143:
        /// x 100 gives column 1 and nothing happens; x 300 passes the loop and is caught below as
        /// column 2; x exactly 60 sits on an edge and gives -1.
        /// </summary>
        private void TranslationView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ListView view = ( sender as ListView );
            int mouseX = e.X;
            int mouseY = e.Y;

            ListViewItem focusedItem = view.GetItemAt(mouseX, mouseY);
            if ( focusedItem == null )
            {
                return;
            }

            int selectedWidth = mouseX;
            int preSubItemWidths = 0;
            int scanSubItemWidth = view.Columns[0].Width;
            int col = -1;
            for ( int column = 1; column < view.Columns.Count; column++ )
            {
                if ( selectedWidth > preSubItemWidths && selectedWidth < scanSubItemWidth )
                {
                    col = column - 1;
                    break;
                }
                preSubItemWidths = scanSubItemWidth;
                scanSubItemWidth += view.Columns[column].Width;
            }
            // The loop never tests the last column, so it is checked here against the edges the
            // loop left.
            if ( ( col == -1 ) && ( selectedWidth > preSubItemWidths ) && ( selectedWidth < scanSubItemWidth ) )
            {
                col = view.Columns.Count - 1;
            }
            if ( col == -1 )
            {
                return;
            }
            if ( col == 2 )
            {
                textBox.Size = new Size(scanSubItemWidth - preSubItemWidths, focusedItem.Bounds.Bottom - focusedItem.Bounds.Top);
                textBox.Location = new Point(preSubItemWidths, focusedItem.Bounds.Y);
                textBox.Tag = focusedItem.SubItems[col];
                textBox.Text = focusedItem.SubItems[col].Text;
                textBox.Show();
                textBox.SelectAll();
                textBox.Focus();
            }
        }

        /// <summary>
        /// Records the code in the static UseLanguageCode and disables the button until another
        /// language is selected.
        /// </summary>
        private void UseBtn_Click(object sender, EventArgs e)
        {
            // With no language selected, the active language shown in the view is used.
            UseLanguageCode = ((LanguageComboBoxItem) languageSelector.SelectedItem)?.Value ?? ActiveLanguage;
            UseBtn.Enabled = false;
        }

        /// <summary>
        /// Releases the components container, which owns the context menu, before the form itself.
        /// </summary>
        protected override void Dispose( bool disposing)
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires their events. OK and Cancel carry DialogResult values and
        /// serve as AcceptButton and CancelButton, so Enter and Escape close the form, unless
        /// MsTranslationDlg_FormClosing refuses while the edit box is open.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.OKBtn = new System.Windows.Forms.Button();
            this.languageSelector = new System.Windows.Forms.ComboBox();
            this.TranslationView = new System.Windows.Forms.ListView();
            this.idHeader = new System.Windows.Forms.ColumnHeader();
            this.fromHeader = new System.Windows.Forms.ColumnHeader();
            this.toHeader = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.proposeTranslationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.proposeAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.cancelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.UseBtn = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Location = new System.Drawing.Point(346, 231);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(75, 23);
            this.CancelBtn.TabIndex = 5;
            this.CancelBtn.Text = "Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.OKBtn.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKBtn.Location = new System.Drawing.Point(427, 231);
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.Size = new System.Drawing.Size(75, 23);
            this.OKBtn.TabIndex = 6;
            this.OKBtn.Text = "OK";
            this.OKBtn.UseVisualStyleBackColor = true;
            this.languageSelector.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.languageSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.languageSelector.FormattingEnabled = true;
            this.languageSelector.Location = new System.Drawing.Point(13, 13);
            this.languageSelector.Name = "languageSelector";
            this.languageSelector.Size = new System.Drawing.Size(381, 21);
            this.languageSelector.TabIndex = 2;
            this.languageSelector.SelectedIndexChanged += new System.EventHandler(this.languageSelector_SelectedIndexChanged);
            this.TranslationView.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.TranslationView.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.TranslationView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.idHeader,
            this.fromHeader,
            this.toHeader});
            this.TranslationView.ContextMenuStrip = this.contextMenuStrip1;
            this.TranslationView.FullRowSelect = true;
            this.TranslationView.GridLines = true;
            this.TranslationView.HideSelection = false;
            this.TranslationView.Location = new System.Drawing.Point(13, 41);
            this.TranslationView.MultiSelect = false;
            this.TranslationView.Name = "TranslationView";
            this.TranslationView.Size = new System.Drawing.Size(489, 184);
            this.TranslationView.TabIndex = 1;
            this.TranslationView.UseCompatibleStateImageBehavior = false;
            this.TranslationView.View = System.Windows.Forms.View.Details;
            this.TranslationView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TranslationView_KeyUp);
            this.TranslationView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.TranslationView_MouseDoubleClick);
            this.idHeader.Text = "String Id";
            this.fromHeader.Text = "Original Text";
            this.fromHeader.Width = 190;
            this.toHeader.Text = "Translated Text";
            this.toHeader.Width = 143;
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.proposeTranslationToolStripMenuItem,
            this.proposeAllToolStripMenuItem,
            this.toolStripSeparator1,
            this.toolStripMenuItem1,
            this.toolStripSeparator2,
            this.cancelToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(180, 126);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            this.proposeTranslationToolStripMenuItem.Name = "proposeTranslationToolStripMenuItem";
            this.proposeTranslationToolStripMenuItem.Size = new System.Drawing.Size(179, 22);
            this.proposeTranslationToolStripMenuItem.Text = "Propose Translation";
            this.proposeTranslationToolStripMenuItem.Click += new System.EventHandler(this.proposeTranslationToolStripMenuItem_Click);
            this.proposeAllToolStripMenuItem.Name = "proposeAllToolStripMenuItem";
            this.proposeAllToolStripMenuItem.Size = new System.Drawing.Size(179, 22);
            this.proposeAllToolStripMenuItem.Text = "Propose All";
            this.proposeAllToolStripMenuItem.Click += new System.EventHandler(this.proposeAllToolStripMenuItem_Click);
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(176, 6);
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(179, 22);
            this.toolStripMenuItem1.Text = "Clear Translations";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.clearTranslationsMenuItem_Click);
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(176, 6);
            this.cancelToolStripMenuItem.Name = "cancelToolStripMenuItem";
            this.cancelToolStripMenuItem.Size = new System.Drawing.Size(179, 22);
            this.cancelToolStripMenuItem.Text = "Cancel";
            this.UseBtn.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.UseBtn.Location = new System.Drawing.Point(400, 11);
            this.UseBtn.Name = "UseBtn";
            this.UseBtn.Size = new System.Drawing.Size(102, 23);
            this.UseBtn.TabIndex = 3;
            this.UseBtn.Text = "Set language";
            this.UseBtn.UseVisualStyleBackColor = true;
            this.UseBtn.Click += new System.EventHandler(this.UseBtn_Click);
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 240);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "label1";
            this.AcceptButton = this.OKBtn;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new System.Drawing.Size(510, 266);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.TranslationView);
            this.Controls.Add(this.UseBtn);
            this.Controls.Add(this.languageSelector);
            this.Controls.Add(this.OKBtn);
            this.Controls.Add(this.CancelBtn);
            this.Name = "MsTranslationDlg";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Translation";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MsTranslationDlg_FormClosing);
            this.Shown += new System.EventHandler(this.TranslationDlg_Shown);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        /// <summary>
        /// Returns an empty Key; the constructor installs it when no key was assigned, so
        /// AccountKey is non-null from then on.
        /// </summary>
        private class DummyAccountKey : IAccountKey
        {
            #region Properties

            public string Key
            {
                get
                {
                    return string.Empty;
                }
            }

            #endregion Properties
        }

        #endregion Methods

        #region Classes

        /// <summary>
        /// Combo box entry: Name is shown, Value holds the language code.
        /// </summary>
        private class LanguageComboBoxItem
        {
            #region Fields

            public string Name;
            public string Value;

            #endregion Fields

            #region Constructors

            public LanguageComboBoxItem(string Name, string Value)
            {
                this.Name = Name;
                this.Value = Value;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// ComboBox shows an item's ToString when no DisplayMember is set, and Sorted orders
            /// items by it.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }

            #endregion Methods
        }
        #endregion Classes
    }
}
