/*
 * Starts the translator service executable under mono at the root address from app settings, waits
 * until it answers, and kills it on dispose. xUnit builds one instance for the test class, and
 * test parallelization is turned off so tests sharing resource files and static dialog state never
 * overlap.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Swiss.Tests
{
    /// <summary>
    /// Starts the translator stand-in from stubs/ at the address that the test .config names.
    /// </summary>
    public class TranslatorServiceFixture : IDisposable
    {
        private readonly Process service;

        public TranslatorServiceFixture()
        {
            string root = ConfigurationManager.AppSettings["TranslatorServiceRoot"];
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TranslatorService.exe");
            service = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {root}") { UseShellExecute = false });
            // Up to 100 tries 100 ms apart, about ten seconds; if none succeeds the constructor
            // still returns and the tests fail on their own.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new WebClient().DownloadString(root + "GetLanguagesForTranslation");
                    return;
                }
                catch (WebException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // Kill only a process that is still running.
            if (!service.HasExited) service.Kill();
        }
    }
}
