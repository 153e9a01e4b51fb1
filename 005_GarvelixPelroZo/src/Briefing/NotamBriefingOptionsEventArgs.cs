/*
 * Carries a NotamBriefingOptions instance inside an EventArgs so event handlers can receive it;
 * the value is set once in the constructor and exposed read-only through Options.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
    class NotamBriefingOptionsEventArgs : EventArgs
    {
        readonly NotamBriefingOptions options;

        public NotamBriefingOptionsEventArgs(NotamBriefingOptions options)
        {
            this.options = options;
        }

        public NotamBriefingOptions Options
        {
            get { return options; }
        }
    }
}
