// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Common
{
    /// <summary>The host's worker pool; the stand-in runs each task at once on the calling thread, so runs stay deterministic.</summary>
    public static class TyronThreadPool
    {
        public static void QueueTask(Action callback, string caller) => callback();
        public static void QueueTask(Action callback) => callback();
        public static void QueueLongDurationTask(Action callback, string caller) => callback();
    }
}
