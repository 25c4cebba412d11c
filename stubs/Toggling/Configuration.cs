// Stand-in for the outside Toggling library (feature toggles), which is not available here: a
// toggle is on when its class name is listed, comma-separated, in the VALRINO_TOGGLES environment
// variable.
using System;
using System.Linq;

namespace Toggling
{
    public static class Configuration
    {
        public static bool IsEnabled<T>()
        {
            string toggles = Environment.GetEnvironmentVariable("VALRINO_TOGGLES") ?? string.Empty;
            return toggles.Split(',').Select(t => t.Trim()).Contains(typeof(T).Name);
        }
    }

    /// <summary>
    /// While on, the downloader takes single tracks only, so playlist addresses are not claimed.
    /// </summary>
    public class SingleTrackWorkflowConfigToggle
    {
    }
}
