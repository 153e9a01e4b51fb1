/*
 * Full-screen container that titles itself and hosts an AircraftDisplayOptionsView on the standard
 * table background; it passes along the same options instance it was given, so the view edits that
 * object directly.
 */
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;
using Android.Views;
using Android.Content;
using System.Drawing.Drawing2D;
using Android.Graphics;
using Android.Widget;
using AircraftDisplayOptions = Garvelix.PelroZo.Drawing.AircraftDisplayOptions;

namespace Garvelix.PelroZo.UI
{
    class AircraftDisplayOptionsScreen : DisplayViewGroup
    {
        AircraftDisplayOptions options;

        public AircraftDisplayOptionsScreen(Context context, AircraftDisplayOptions options)
            : base(context)
        {
            this.options = options;
            // Matching the parent in both directions makes the screen fill its host.
            this.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            this.SetBackgroundDrawable(SimpleTableViewController.CreateStandardBackground());
            this.Title = "Symbol and Colours";
            this.Content = new AircraftDisplayOptionsView(this.Context, options);
        }
    }
}
