// Stand-in for UnityEngine.SystemInfo (Unity engine): plain replacement reporting this machine plainly.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static bool supportsImageEffects
        {
            get { return true; }
        }

    }
}
