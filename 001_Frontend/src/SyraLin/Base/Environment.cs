using System;

#if __IOS__
#elif __ANDROID__
using Android.OS;
using Android.Content.Res;
#else
#endif

namespace SyraLin.Base
{
    public static class Environment
    {
        public enum EEnvironment
        {
            Dev,
            QA,
            Live,
        }
        public static Environment.EEnvironment Type
        {
            get
            {
                return Environment.EEnvironment.Live;
            }
        }
    }

}
