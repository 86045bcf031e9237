// An example of a program that uses the library: its settings live in an IniFile that a
// PropertyGrid edits, and its captions are translated with MsTranslationDlg.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Swiss.Example
{
    /// <summary>
    /// Each public string field holds a caption and carries a Description attribute. The same
    /// instance goes to every MsTranslationDlg call below, and its fields are read again after
    /// Translate.
    /// </summary>
    internal class ExampleTexts : MsTranslationDlg.Translations
    {
        [Description("Window")] public string Caption = "Swiss example";
        [Description("Window")] public string TranslateCaption = "Translate...";
    }

    internal class ExampleKey : IAccountKey
    {
        public string Key => "example key";
    }

    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // A bare file name: the settings are kept under IniFile.AppData.
            IniFile settings = new IniFile("SwissExample.ini") { AutoWrite = true };
            int width = settings.ReadInteger("Window", "Width", 480);
            int height = settings.ReadInteger("Window", "Height", 360);
            settings.ReadString("Window", "Greeting", "Hello");
            // The comment goes after the Greeting value, and the grid shows it as that property's
            // description.
            settings.WriteComment("Window", "Greeting", "Edit me in the grid");
            settings.UpdateFile();
            Console.WriteLine($"Settings: {settings.FileName}");

            ExampleTexts texts = new ExampleTexts();
            Form window = new Form { Width = width, Height = height, Text = texts.Caption };
            // The grid edits the settings' Bag, so a change made there is stored in settings and
            // written to its file.
            PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = settings.Bag };
            Button translate = new Button { Dock = DockStyle.Bottom, Text = texts.TranslateCaption };
            translate.Click += (sender, e) =>
            {
                // The key is set on every click, before any other MsTranslationDlg call in the
                // handler.
                MsTranslationDlg.AccountKey = new ExampleKey();
                MsTranslationDlg.InitialTranslation(texts);
                // Falls back to German when no language code has been chosen yet.
                MsTranslationDlg.Execute(texts, MsTranslationDlg.UseLanguageCode ?? "de");
                // The captions are set again only when Translate reports success. Otherwise the
                // window keeps its current texts.
                if (MsTranslationDlg.Translate(MsTranslationDlg.UseLanguageCode, texts))
                {
                    texts.SetText(window, texts.Caption);
                    texts.SetText(translate, texts.TranslateCaption);
                }
            };
            window.Controls.Add(grid);
            window.Controls.Add(translate);

            Application.Run(window);
        }
    }
}
