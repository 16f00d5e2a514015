using System;

#if __IOS__
using Foundation;
using UIKit;
#elif __ANDROID__
using Android.OS;
using Android.Content.Res;
using Android.Preferences;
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
