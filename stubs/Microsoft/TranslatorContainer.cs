// Stand-in for the client proxy of the translator web service, which no package registry
// serves: only the members that MsTranslationDlg calls. It builds real OData queries on the
// service root it is given, through System.Data.Services.Client.
using System;
using System.Data.Services.Client;

namespace Microsoft
{
    public class TranslatorContainer : DataServiceContext
    {
        public TranslatorContainer(Uri serviceRoot)
            : base(serviceRoot)
        {
        }

        public DataServiceQuery<Language> GetLanguagesForTranslation()
        {
            return CreateQuery<Language>("GetLanguagesForTranslation");
        }

        public DataServiceQuery<Translation> Translate(string Text, string To, string From)
        {
            return CreateQuery<Translation>("Translate")
                .AddQueryOption("Text", Literal(Text))
                .AddQueryOption("To", Literal(To))
                .AddQueryOption("From", Literal(From));
        }

        /// <summary>
        /// An OData string literal for a query option: the text in single quotes, its own quotes
        /// doubled, escaped for the URI.
        /// </summary>
        private static string Literal(string value)
        {
            return $"'{Uri.EscapeDataString(value.Replace("'", "''"))}'";
        }
    }

    public class Language
    {
        public string Code { get; set; }
    }

    public class Translation
    {
        public string Text { get; set; }
    }
}
