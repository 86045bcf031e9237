// Stand-in for the translator web service, which cannot be reached from here: a plain local
// service on HttpListener that answers the two operations TranslatorContainer asks for, in the
// OData Atom form that DataServiceContext reads. It knows a short list of languages and
// "translates" a text by marking it with the target language's code.
// Start: mono TranslatorService.exe http://127.0.0.1:8731/
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace TranslatorService
{
    internal static class Program
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace Data = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        private static readonly XNamespace Metadata = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

        /// <summary>
        /// The languages offered; "tlh" is one that the framework does not know as a neutral culture.
        /// </summary>
        private static readonly string[] Languages = { "de", "en", "fr", "tlh" };

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: TranslatorService <address>, such as http://127.0.0.1:8731/");
                return 2;
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine($"Translator stand-in listening on {args[0]}");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            Uri url = context.Request.Url;
            // The client asks for an operation with query options as "Translate()?Text=..."
            string operation = url.Segments.Last().TrimEnd('(', ')');
            XElement feed;
            switch (operation)
            {
                case "GetLanguagesForTranslation":
                    feed = Feed(url, Languages.Select(code => new XElement(Data + "Code", code)));
                    break;
                case "Translate":
                    var query = HttpUtility.ParseQueryString(url.Query);
                    string text = Literal(query["Text"]);
                    string to = Literal(query["To"]);
                    feed = Feed(url, new[] { new XElement(Data + "Text", $"[{to}] {text}") });
                    break;
                default:
                    context.Response.StatusCode = 404;
                    return;
            }

            Console.WriteLine($"{operation}: {url.Query}");
            byte[] body = Encoding.UTF8.GetBytes(feed.ToString());
            context.Response.ContentType = "application/atom+xml;charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// An Atom feed with one entry for each property, its id an absolute URI.
        /// </summary>
        private static XElement Feed(Uri url, IEnumerable<XElement> properties)
        {
            string updated = DateTime.UtcNow.ToString("o");
            return new XElement(Atom + "feed",
                new XAttribute(XNamespace.Xmlns + "d", Data),
                new XAttribute(XNamespace.Xmlns + "m", Metadata),
                new XElement(Atom + "id", url.AbsoluteUri),
                new XElement(Atom + "title", ""),
                new XElement(Atom + "updated", updated),
                properties.Select((property, index) => new XElement(Atom + "entry",
                    new XElement(Atom + "id", $"{url.GetLeftPart(UriPartial.Path)}({index})"),
                    new XElement(Atom + "title", ""),
                    new XElement(Atom + "updated", updated),
                    new XElement(Atom + "author", new XElement(Atom + "name", "")),
                    new XElement(Atom + "content", new XAttribute("type", "application/xml"),
                        new XElement(Metadata + "properties", property)))));
        }

        /// <summary>
        /// The text of an OData string literal such as 'it''s': unquoted, its quotes single.
        /// </summary>
        private static string Literal(string value)
        {
            return (value ?? "").Trim('\'').Replace("''", "'");
        }
    }
}
