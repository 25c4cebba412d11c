using System;
using System.IO;
using System.Runtime.CompilerServices;

using Xunit;

// The tests share the library's singletons (cookies, sign-ins, toggles), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValriNo.Tests
{
    /// <summary>
    /// Starts the web stand-in on tests/data/web before the first test, at the port and CA path
    /// that the run's http_proxy and SSL_CERT_FILE name (test.runsettings).
    /// </summary>
    internal static class WebStandInStart
    {
        /// <summary>
        /// tests/data/web, the folder the stand-in serves.
        /// </summary>
        internal static string Root { get; private set; }

        [ModuleInitializer]
        internal static void Start()
        {
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "data", "web")))
            {
                root = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(root));
            }
            Root = Path.Combine(root, "data", "web");
            int port = new Uri(Environment.GetEnvironmentVariable("http_proxy")).Port;
            WebStandIn.StandIn.Start(Root, port, Environment.GetEnvironmentVariable("SSL_CERT_FILE"));
        }
    }
}
