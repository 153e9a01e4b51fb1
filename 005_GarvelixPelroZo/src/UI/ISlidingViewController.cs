using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// A view controller that is laid out sideways.
    /// </summary>
    internal interface ISlidingViewController
    {
        /// <summary>
        /// Delegate that receives this controller's sliding events.
        /// </summary>
        SlidingViewDelegate Delegate { get; }
    }
}
