/*
 * Extension that passes an action straight to the activity's RunOnUiThread.
 */
using Android.App;
using System;

namespace Garvelix.PelroZo
{
    internal static class AndroidExtensions
    {
        public static void RunOnUIThreadFixed(this Activity activity, Action action)
        {
            activity.RunOnUiThread(action);
        }
    }
}
