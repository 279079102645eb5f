/*
 * Holds a single static reference to the app last passed to Initialize, which App's constructor
 * calls, so code without an app reference can reach it through Current.
 */
using Newtonsoft.Json;

using Log = NLog.LogManager;

using ZenmeTix.Helpers;
using ZenmeTix.IO;
using ZenmeTix.Licensing;
using ZenmeTix.TinyIoC;
using ZenmeTix.Utility;

namespace ZenmeTix
{
    public class _LognormalApp
    {
        public static IApp Current { get; private set; }

        public static void Initialize(IApp app)
        {
            Current = app;
        }
    }
}
