/*
 * Event payload that wraps one InfoViewLine; it derives from EventArgs so it can be used with
 * EventHandler<T> to say which line an event concerns.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Icu.Text;
using Android.Webkit;
using Android.Widget;
using Garvelix.PelroZo.Drawing;
using Java.Util;

namespace Garvelix.PelroZo.UI
{
    internal class InfoViewLineEventArgs : EventArgs
    {
        public InfoViewLine Line;

        public InfoViewLineEventArgs(InfoViewLine line)
        {
            this.Line = line;
        }
    }
}
