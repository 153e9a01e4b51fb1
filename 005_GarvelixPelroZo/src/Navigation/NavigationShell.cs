/*
 * Creates and wires the set of in-flight display parts: the virtual radar, the instrument strip,
 * the start button, the warning and alert views, the position and direction instruments, the
 * airfield brief, and, off phones, a permanent traffic instrument. The constructor builds every
 * part from the shared environment and attaches handlers. Those handlers mostly forward to the
 * planning screen or open popups anchored on the part that was tapped. Other code reaches the
 * parts through read-only properties, and this class keeps no other state.
 */
using System;

using Garvelix.Aviation;
using Garvelix.PelroZo.UI;

using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation
{
	internal class NavigationShell
	{
		public NavigationShell(ApplicationEnvironment environment, PlanningScreen mainScreen)
		{
			this.environment = environment;
            this.mainScreen = mainScreen;

            navigationVirtualRadar = new NavigationVirtualRadar(environment, mainScreen);
            navigationVirtualRadar.UserSwiped += new EventHandler(OnVirtualRadarSwiped);

            // The instrument strip and the other parts are built once here. The properties always
            // return these same instances.
            instrumentStrip = new InstrumentStrip(environment.Trip, environment.DataManager, environment.AtmosphericModelManager, environment.InFlightServices, environment.Options.InstrumentOptions);

            startButton = new RoundButton(PelroZoGraphicResources.StartButtonImage, ScaledRendering.HitTestSize, (int)ScaledRendering.MM(0.5f));

            warningView = new WarningView(environment.InFlightServices.WarningService, environment.DataManager, environment.InFlightServices.NavigationData);

            alertView = new AlertView(environment.InFlightServices.WarningService);

            PositionInstrument pos = new PositionInstrument(environment.DataManager.WaypointManager, environment.InFlightServices, environment.DataManager.MagneticDeclination, environment.Options.InstrumentOptions, environment.Options.MappingOptions);
            pos.FindClick += new EventHandler(OnFindClick);
            pos.PositionClick += new EventHandler(OnPositionClick);
            positionHost = new InstrumentHostControl(pos);

            directionIndicatorHost = new DirectionIndicatorHost(environment.DataManager, environment.InFlightServices, environment.Options.InstrumentOptions);

            airfieldBrief = new AirfieldBrief(environment.InFlightServices, environment.DataManager.NotamManager, environment.Trip);

            // The traffic instrument and its host exist only off phones. On a phone,
            // TrafficInstrumentHost returns null.
            if (HasPermanentTrafficDisplay)
            {
                TrafficInstrument traffic = new TrafficInstrument(environment.Trip, environment.Options.AircraftDisplayOptions, environment.Options.OtherAircraftDisplayOptions, environment.InFlightServices.NavigationData, environment.InFlightServices.OtherAircraftService, environment.InFlightServices.WarningService, false);
                traffic.Click += new EventHandler(OnTrafficClick);
                trafficHost = new InstrumentHostControlWithLongPress(traffic);
                ((InstrumentHostControlWithLongPress)trafficHost).LongTap += new EventHandler(OnTrafficLongTap);
            }

            // A short tap on the start button opens NavigationMenu. A long tap opens Direct To,
            // but only when a position is known.
            startButton.ShortTap += new EventHandler(OnShowMenu);
            startButton.LongTap += new EventHandler(OnShowDirectTo);

            airfieldBrief.Clicked += new EventHandler(OnAirfieldBriefClicked);
		}

        /// <summary>
        /// Null on phones, because it is assigned only when HasPermanentTrafficDisplay is true.
        /// </summary>
        InstrumentHostControl trafficHost;
        public InstrumentHostControl TrafficInstrumentHost
        {
            get
            {
                return trafficHost;
            }
        }

        void OnTrafficLongTap(object sender, EventArgs e)
        {
            mainScreen.ToggleTrafficExpansion();
        }

        void OnTrafficClick(object sender, EventArgs e)
        {
            // The radar popup is anchored on trafficHost, which exists whenever this handler is
            // attached.
            UserInterfaceHelpers.LaunchInPopup(new OtherAircraftRadarScreen(mainScreen, environment.InFlightServices), trafficHost, true);
        }

        /// <summary>
        /// True on every device that is not a phone. NavigationMenu uses this to hide its Traffic
        /// row when the instrument is always on screen.
        /// </summary>
        public static bool HasPermanentTrafficDisplay
        {
            get
            {
                return !ScaledRendering.IsPhone;
            }
        }

        /// <summary>
        /// Prefers the nearest airfield from the ground situation service, and falls back to the
        /// extended-centreline plotter's implicit airfield. If neither exists, nothing opens and no
        /// feature use is recorded.
        /// </summary>
        void OnAirfieldBriefClicked(object sender, EventArgs e)
        {
            Aerodrome airfield = null;
            if (environment.InFlightServices.GroundSituationService.NearestAirfield != null)
            {
                airfield = environment.InFlightServices.GroundSituationService.NearestAirfield;
            }
            else
            {
                airfield = environment.InFlightServices.ExtendedCentrelinePlotter.ImplicitAirfield;
            }

            if (airfield == null)
            {
                return;
            }

            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedAirfieldBriefMenu);

            UserInterfaceHelpers.LaunchInPopup(new AirfieldBriefMenu(environment, mainScreen, airfield), airfieldBrief, airfieldBrief.Bounds, true);
        }

        void OnVirtualRadarSwiped(object sender, EventArgs e)
        {
            mainScreen.ShowScratchPad();
        }

        void OnFindClick(object sender, EventArgs e)
        {
            mainScreen.LaunchFeature(MajorFeature.FindInFlight);
        }

        void OnPositionClick(object sender, EventArgs e)
        {
            mainScreen.ShowPilotLog();
        }

        void OnShowDirectTo(object sender, EventArgs e)
        {
            // A Direct To without a known position is not offered. The long tap does nothing until
            // there is a fix.
            if (environment.InFlightServices.NavigationData.Position != Garvelix.Mapping.EarthPosition.Unknown)
            {
                UserInterfaceHelpers.LaunchModally(new Garvelix.PelroZo.Briefing.DirectToScreen(environment), mainScreen, true);
            }
        }

        void OnShowMenu(object sender, EventArgs e)
        {
            // A new NavigationMenu is built on every tap, so its conditional rows reflect the
            // state at that moment.
            UserInterfaceHelpers.LaunchInPopup(new NavigationMenu(environment, mainScreen), startButton, startButton.DrawingBounds, true);
        }

        AirfieldBrief airfieldBrief;
        public AirfieldBrief AirfieldBrief
        {
            get
            {
                return airfieldBrief;
            }
        }

        DirectionIndicatorHost directionIndicatorHost;
        public DirectionIndicatorHost DirectionIndicatorHost
        {
            get
            {
                return directionIndicatorHost;
            }
        }

        InstrumentHostControl positionHost;
        public InstrumentHostControl PositionHost
        {
            get
            {
                return positionHost;
            }
        }

        AlertView alertView;
        public AlertView AlertView
        {
            get
            {
                return alertView;
            }
        }

        WarningView warningView;
        public WarningView WarningView
        {
            get
            {
                return warningView;
            }
        }

        NavigationVirtualRadar navigationVirtualRadar;
        public NavigationVirtualRadar VirtualRadar
        {
            get
            {
                return navigationVirtualRadar;
            }
        }

        InstrumentStrip instrumentStrip;
        public InstrumentStrip Instruments
        {
            get
            {
                return instrumentStrip;
            }
        }

        RoundButton startButton;
        public RoundButton StartButton
        {
            get
            {
                return startButton;
            }
        }

        ApplicationEnvironment environment;
        PlanningScreen mainScreen;
        
		}
}
