/*
 * Hosts a flight details screen in a dockable tab that opens docked at the top. The screen is
 * created on the first attach to the environment, fills the window, and then receives its
 * appearing and appeared calls in that order.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Garvelix.PelroZo.UI;

using TD.SandDock;

namespace Garvelix.PelroZo.Planning
{
    internal class FlightDetailsWindow : EnvironmentWindow
    {
        public FlightDetailsWindow()
        {
            InitializeComponent();

            // Assigned after InitializeComponent so these captions replace the ones it sets.
            Text = "Flight Details";
            TabText = "Flight Details";
            Guid = WindowGuid;

            SetPositionMetaData(DockSituation.Docked, ContainerDockLocation.Top);
        }

        protected override void AttachToEnvironment()
        {
            // A later attach keeps the existing screen rather than adding a second one.
            if (mainScreen != null)
                return;

            mainScreen = new FlightDetailsScreen(Environment) { Dock = DockStyle.Fill };
            Controls.Add(mainScreen);
            PrimaryControl = mainScreen;

            mainScreen.OnAppearing();
            mainScreen.OnAppeared();
        }

        protected override void DetachFromEnvironment()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FlightDetailsWindow));
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BorderStyle = TD.SandDock.Rendering.BorderStyle.Flat;
            Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            Guid = new Guid("a76b7f33-7404-4adb-bb97-b246739c14e3");
            Name = "FlightDetailsWindow";
            TabImage = (Image)resources.GetObject("$this.TabImage");
            Text = "Fuel";
            ResumeLayout(false);
        }

        public static readonly Guid WindowGuid = new Guid("{A76B7F33-7404-4adb-BB97-B246739C14E3}");

        private FlightDetailsScreen mainScreen;

        private IContainer components;
    }
}
