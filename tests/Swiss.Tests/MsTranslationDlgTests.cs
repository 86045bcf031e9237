/*
 * Tests MsTranslationDlg's static API: InitialTranslation writing the "en" resource file,
 * Translate applying a language file to an object, and Execute running the modal editing dialog.
 * Each test starts and ends with no resource files for this executable, and with a test account
 * key so the dialog queries the translator service that the fixture starts. Interactive tests go
 * through the private Execute helper. It waits on a timer until the dialog is visible, runs the
 * test's actions inside the dialog's message loop, and rethrows any failure once the modal call
 * returns. Other helpers find controls by name and call their protected handlers by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Xunit;

namespace Swiss.Tests
{
    public class MsTranslationDlgTests : IClassFixture<TranslatorServiceFixture>, IDisposable
    {
        /// <summary>
        /// Mixes fields and a property, grouped by Description, so tests cover both member kinds;
        /// Hidden has no Description yet is still written by InitialTranslation.
        /// </summary>
        public class Texts : MsTranslationDlg.Translations
        {
            [Description("Main")] public string Title = "Settings";
            [Description("Main")] public string Count { get; set; } = "{0} of {1}";
            [Description("Buttons")] public string Close = "Close";
            public string Hidden = "not listed";
        }

        /// <summary>
        /// Any non-null key counts as an account; OpensWithoutAnAccountKey sets AccountKey to null
        /// instead.
        /// </summary>
        private class TestKey : IAccountKey
        {
            public string Key => "test key";
        }

        /// <summary>
        /// Resource files are named "&lt;exe&gt;.&lt;language&gt;.resource" in ResourcePath, e.g.
        /// "App.de.resource" for an executable App.exe, as FileOf builds them.
        /// </summary>
        private static readonly string ExeName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);

        /// <summary>
        /// xUnit makes a new instance per test, so this resets AccountKey (one test nulls it) and
        /// removes any language files left from earlier runs.
        /// </summary>
        public MsTranslationDlgTests()
        {
            MsTranslationDlg.AccountKey = new TestKey();
            DeleteResourceFiles();
        }

        public void Dispose() => DeleteResourceFiles();

        private static void DeleteResourceFiles()
        {
            // Matches every language file of this executable, including the "en" file written by
            // InitialTranslation.
            foreach (string file in Directory.GetFiles(MsTranslationDlg.ResourcePath, ExeName + ".*.resource"))
                File.Delete(file);
        }

        private static string FileOf(string language) => Path.Combine(MsTranslationDlg.ResourcePath, $"{ExeName}.{language}.resource");

        /// <summary>
        /// Takes alternating keys and values, so the array length must be even.
        /// </summary>
        private static void WriteResource(string language, params string[] keysAndValues)
        {
            using (ResourceWriter writer = new ResourceWriter(FileOf(language)))
                for (int i = 0; i < keysAndValues.Length; i += 2)
                    writer.AddResource(keysAndValues[i], keysAndValues[i + 1]);
        }

        /// <summary>
        /// Casts every value to string, so the file must hold only string resources.
        /// </summary>
        private static Dictionary<string, string> ReadResource(string language)
        {
            using (ResourceReader reader = new ResourceReader(FileOf(language)))
                return reader.Cast<DictionaryEntry>().ToDictionary(e => (string)e.Key, e => (string)e.Value);
        }

        /// <summary>
        /// Runs Execute and, once the dialog shows, acts on it as a user would; the act ends by closing it.
        /// </summary>
        private static bool Execute(MsTranslationDlg.Translations texts, string language, Action<Form> act)
        {
            // Set from the tick handler, because an exception thrown there would surface in the
            // message loop rather than in the test.
            Exception error = null;
            // A Windows Forms timer ticks on the UI thread, so the handler runs inside the modal
            // loop of MsTranslationDlg.Execute and may touch the controls directly.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    Form dialog = Application.OpenForms.OfType<MsTranslationDlg>().FirstOrDefault();
                    // Keep polling every 100 ms until the dialog exists and is shown.
                    if (dialog == null || !dialog.Visible) return;
                    // Stopped before act so the act runs once, even if it pumps messages.
                    timer.Stop();
                    try
                    {
                        act(dialog);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                        // Setting DialogResult closes the modal dialog, so
                        // MsTranslationDlg.Execute returns and the failure can be rethrown.
                        dialog.DialogResult = DialogResult.Abort;
                    }
                };
                timer.Start();
                // Blocks until the dialog closes; the tick handler drives it meanwhile.
                bool result = MsTranslationDlg.Execute(texts, language);
                if (error != null) throw new Exception("In the dialog: " + error.Message, error);
                return result;
            }
        }

        /// <summary>
        /// Looks only among the form's direct child controls.
        /// </summary>
        private static T Find<T>(Form dialog, string name) where T : Control => (T)dialog.Controls[name];

        /// <summary>
        /// Rows are looked up by item key, which the tests expect to be the member name.
        /// </summary>
        private static ListViewItem Row(Form dialog, string key) => Find<ListView>(dialog, "TranslationView").Items[key];

        /// <summary>
        /// Calls a protected On… method by reflection to simulate input; the parameter type is
        /// taken from e, so KeyEventArgs selects OnKeyUp(KeyEventArgs).
        /// </summary>
        private static void Raise(Control control, string handler, EventArgs e)
        {
            control.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        private static void Click(Form dialog, string menuItem)
        {
            Find<ListView>(dialog, "TranslationView").ContextMenuStrip.Items[menuItem].PerformClick();
        }

        /// <summary>
        /// The in-place edit box, shown over the Translated Text cell.
        /// </summary>
        private static TextBox EditBox(Form dialog)
        {
            // Single fails unless exactly one edit box, tagged with the sub-item it edits, is
            // open.
            return Find<ListView>(dialog, "TranslationView").Controls.OfType<TextBox>().Single(t => t.Tag is ListViewItem.ListViewSubItem);
        }

        [Fact]
        public void InitialTranslationWritesEveryPublicMemberOnce()
        {
            Texts texts = new Texts();
            MsTranslationDlg.InitialTranslation(texts);
            // The second call after a change must not overwrite: the file keeps the first values.
            texts.Title = "Changed";
            MsTranslationDlg.InitialTranslation(texts);

            // Every public member is written under its member name, with or without a Description.
            Assert.Equal(new Dictionary<string, string> { { "Title", "Settings" }, { "Close", "Close" }, { "Hidden", "not listed" }, { "Count", "{0} of {1}" } }, ReadResource("en"));
        }

        [Fact]
        public void TranslateAppliesALanguageFile()
        {
            // "Unknown" matches no member and is skipped; Close has no entry and keeps its
            // default.
            WriteResource("de", "Title", "Einstellungen", "Count", "{0} von {1}", "Unknown", "ignored");
            Texts texts = new Texts();

            Assert.True(MsTranslationDlg.Translate("de", texts));
            Assert.Equal("Einstellungen", texts.Title);
            Assert.Equal("{0} von {1}", texts.Count);
            Assert.Equal("Close", texts.Close);
            // With no "fr" file, Translate reports false.
            Assert.False(MsTranslationDlg.Translate("fr", texts));
        }

        [Fact]
        public void ExecuteEditsAndSavesOnOk()
        {
            Texts texts = new Texts();
            MsTranslationDlg.InitialTranslation(texts);
            // Only Title is translated, so the other rows start empty.
            WriteResource("de", "Title", "Einstellungen");

            bool ok = Execute(texts, "de", dialog =>
            {
                ListView view = Find<ListView>(dialog, "TranslationView");
                Assert.Equal(new[] { "Main", "Buttons" }, view.Groups.Cast<ListViewGroup>().Take(2).Select(g => g.Header));
                Assert.Equal("Main", Row(dialog, "Count").Group.Header);
                // Sub-items are key, original text and translation.
                Assert.Equal(new[] { "Title", "Settings", "Einstellungen" }, Row(dialog, "Title").SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));

                view.FocusedItem = Row(dialog, "Close");
                // F2 on the focused row opens the editor on its translation.
                Raise(view, "OnKeyUp", new KeyEventArgs(Keys.F2));
                EditBox(dialog).Text = "Schliessen";
                // Enter commits the edit to the cell.
                Raise(EditBox(dialog), "OnKeyUp", new KeyEventArgs(Keys.Enter));
                Assert.Equal("Schliessen", Row(dialog, "Close").SubItems[2].Text);

                Rectangle bounds = Row(dialog, "Title").Bounds;
                // X falls 5 px past the first two columns, into the translation column, and Y 2 px
                // into the Title row, so the double-click opens that cell.
                Raise(view, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, view.Columns[0].Width + view.Columns[1].Width + 5, bounds.Y + 2, 0));
                EditBox(dialog).Text = "Typo";
                // Escape discards the typed text; the cell keeps its earlier value.
                Raise(EditBox(dialog), "OnKeyUp", new KeyEventArgs(Keys.Escape));
                Assert.Equal("Einstellungen", Row(dialog, "Title").SubItems[2].Text);

                Find<Button>(dialog, "OKBtn").PerformClick();
            });

            Assert.True(ok);
            Dictionary<string, string> saved = ReadResource("de");
            Assert.Equal("Einstellungen", saved["Title"]);
            Assert.Equal("Schliessen", saved["Close"]);
            // Untranslated rows are saved as empty strings, so every member gets an entry.
            Assert.Equal("", saved["Count"]);
        }

        [Fact]
        public void CancelSavesNothing()
        {
            bool ok = Execute(new Texts(), "de", dialog =>
            {
                // Proposals fill the grid, and Cancel must discard them with the rest.
                Click(dialog, "proposeAllToolStripMenuItem");
                Find<Button>(dialog, "CancelBtn").PerformClick();
            });

            Assert.False(ok);
            Assert.False(File.Exists(FileOf("de")));
        }

        [Fact]
        public void PlaceholderMismatchesAreColoured()
        {
            // Count's original has {0} and {1} but its translation only {0}; Title's translation
            // uses {1} where the original has {0}; Close keeps {0}.
            Texts texts = new Texts { Title = "{0} items", Close = "Close {0}" };
            WriteResource("de", "Count", "{0}", "Title", "{1} Dinge", "Close", "{0} schliessen");

            Execute(texts, "de", dialog =>
            {
                Assert.Equal(Color.Red, Row(dialog, "Count").BackColor);
                Assert.Equal(Color.Orange, Row(dialog, "Title").BackColor);
                Assert.Equal(SystemColors.Window, Row(dialog, "Close").BackColor);
                dialog.Close();
            });
        }

        [Fact]
        public void LanguagesComeFromTheService()
        {
            // Only a French file exists; German has none.
            WriteResource("fr", "Title", "Paramètres");

            Execute(new Texts(), "de", dialog =>
            {
                ComboBox selector = Find<ComboBox>(dialog, "languageSelector");
                // The list comes from the service; "tlh" appears as its bare code.
                Assert.Equal(new[] { "English", "French", "German", "tlh" }, selector.Items.Cast<object>().Select(i => i.ToString()));
                Assert.Equal("German", selector.SelectedItem.ToString());
                Assert.Equal("de | Microsoft Translate available for: de", Find<Label>(dialog, "label1").Text);
                // With no "de" file the translation column is empty.
                Assert.Equal("", Row(dialog, "Title").SubItems[2].Text);

                selector.SelectedItem = selector.Items.Cast<object>().Single(i => i.ToString() == "French");
                // Changing the language reloads the column from that language's file.
                Assert.Equal("Paramètres", Row(dialog, "Title").SubItems[2].Text);
                Find<Button>(dialog, "UseBtn").PerformClick();
                dialog.Close();
            });

            Assert.Equal("fr", MsTranslationDlg.UseLanguageCode);
            // Only languages with a resource file are listed, mapped from code to display name.
            Assert.Equal(new Dictionary<string, string> { { "fr", "French" } }, MsTranslationDlg.TranslatedLanguages);

            // A listed language whose tag the framework does not know.
            Execute(new Texts(), "tlh", dialog =>
            {
                // A tag with no framework culture is shown as the code itself.
                Assert.Equal("tlh", Find<ComboBox>(dialog, "languageSelector").SelectedItem.ToString());
                dialog.Close();
            });
        }

        [Fact]
        public void ProposalsFillEmptyTranslationsAndClearEmptiesThem()
        {
            WriteResource("de", "Title", "Einstellungen");

            Execute(new Texts(), "de", dialog =>
            {
                ContextMenuStrip menu = Find<ListView>(dialog, "TranslationView").ContextMenuStrip;
                Row(dialog, "Close").Selected = true;
                // Raising Opening lets the menu enable its items for the current selection.
                Raise(menu, "OnOpening", new CancelEventArgs());
                Assert.True(menu.Items["proposeTranslationToolStripMenuItem"].Enabled);

                Click(dialog, "proposeTranslationToolStripMenuItem");
                // The service answers with the text prefixed by the target code in brackets.
                Assert.Equal("[de] Close", Row(dialog, "Close").SubItems[2].Text);
                Assert.Equal("", Row(dialog, "Count").SubItems[2].Text);

                Click(dialog, "proposeAllToolStripMenuItem");
                Assert.Equal("[de] {0} of {1}", Row(dialog, "Count").SubItems[2].Text);
                // Propose all fills only empty translations and leaves existing ones.
                Assert.Equal("Einstellungen", Row(dialog, "Title").SubItems[2].Text);

                // This item clears every translation.
                Click(dialog, "toolStripMenuItem1");
                Assert.All(Find<ListView>(dialog, "TranslationView").Items.Cast<ListViewItem>(), row => Assert.Equal("", row.SubItems[2].Text));
                dialog.Close();
            });
        }

        [Fact]
        public void OpensWithoutAnAccountKey()
        {
            // Without a key the dialog must open and work with no service calls.
            MsTranslationDlg.AccountKey = null;

            // A null member value shows as an empty original cell.
            Execute(new Texts { Title = null }, "de", dialog =>
            {
                ContextMenuStrip menu = Find<ListView>(dialog, "TranslationView").ContextMenuStrip;
                Assert.Empty(Find<ComboBox>(dialog, "languageSelector").Items);
                Assert.Equal("none", Find<Label>(dialog, "label1").Text);
                Assert.Equal("", Row(dialog, "Title").SubItems[1].Text);
                Find<Button>(dialog, "UseBtn").PerformClick();
                // With nothing selected, Use keeps the language the dialog was opened with.
                Assert.Equal("de", MsTranslationDlg.UseLanguageCode);
                Row(dialog, "Close").Selected = true;
                Raise(menu, "OnOpening", new CancelEventArgs());
                // Proposals need the service, so they stay disabled without a key.
                Assert.False(menu.Items["proposeAllToolStripMenuItem"].Enabled);
                dialog.Close();
            });

            MsTranslationDlg.AccountKey = null;
            WriteResource("fr", "Title", "Paramètres");
            // Without a key the display name falls back to the code.
            Assert.Equal(new Dictionary<string, string> { { "fr", "fr" } }, MsTranslationDlg.TranslatedLanguages);
        }
    }
}
