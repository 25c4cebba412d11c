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
        [ModuleInitializer]
        internal static void Start()
        {
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "data", "web")))
            {
                root = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(root));
            }
            int port = new Uri(Environment.GetEnvironmentVariable("http_proxy")).Port;
            WebStandIn.StandIn.Start(Path.Combine(root, "data", "web"), port, Environment.GetEnvironmentVariable("SSL_CERT_FILE"));
        }
    }
}
