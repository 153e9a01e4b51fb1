using System;
using System.Threading;
using System.Threading.Tasks;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
  /// <summary>
  /// Manages the creation of penetration calculations for navigation
  /// </summary>
  internal class NavigationPenetrationCalculation
  {
    /// <summary>
    /// Distance ahead, in miles, that the in-flight calculation looks.
    /// </summary>
    public const int VIEWAHEADMILES = 10;
    /// <summary>
    /// 10 * 60 / 50 = 12 minutes in integer arithmetic: 10 miles at a 50-knot closing speed.
    /// </summary>
    public const int VIEWAHEADMINUTES = VIEWAHEADMILES * 60 / 50; // 50 -knot head wind

    private Garvelix.Aviation.DataManager dataManager;
    private NavigationData                  navigationData;
    private GpsServices                     gpsServices;
    private SituationService                situationService;
    private WarningThresholdOptions         thresholdOptions;
    private IndependentTimer                updateTimer;
    private CancellationTokenSource         cancellationTokenSource;
    private PenetrationCalculationResults   results;
    public event EventHandler               ResultsChanged;

    public NavigationPenetrationCalculation(Garvelix.Aviation.DataManager dataManager, NavigationData navigationData, GpsServices gpsServices, SituationService situationService, WarningThresholdOptions thresholdOptions)
    {
      this.dataManager = dataManager;
      this.navigationData = navigationData;
      this.gpsServices = gpsServices;
      this.situationService = situationService;
      this.thresholdOptions = thresholdOptions;

      // Used as a delay before a refresh. It is only enabled by events and stops itself on each
      // tick.
      updateTimer = new IndependentTimer(TimeSpan.FromMilliseconds(2000));
      updateTimer.Tick += OnUpdateTimerTick;

      gpsServices.DeviceStateChanged += OnGpsDeviceStateChanged;
      dataManager.AirspaceManager.EntitiesChanged += OnInputDataChanged;
      dataManager.NotamManager.NotamsChanged += OnInputDataChanged;
      thresholdOptions.OptionsChanged += OnInputDataChanged;

      // The arguments set how much each value must change before ValueChanged fires. The finer
      // checks are done in OnNavigationDataChanged.
      navigationData.GetAltitudeMonitor(10f).ValueChanged += OnNavigationDataChanged;
      navigationData.GetTrackMonitor(2f).ValueChanged += OnNavigationDataChanged;
      navigationData.GetPositionMonitor(0.5).ValueChanged += OnNavigationDataChanged;
      navigationData.GetSpeedMonitor(10f).ValueChanged += OnNavigationDataChanged;
      navigationData.GetVerticalSpeedMonitor(250f).ValueChanged += OnNavigationDataChanged;

      situationService.SituationChanged += OnSituationChanged;
    }

    public Garvelix.Aviation.DataManager DataManager
    {
      get { return dataManager; }
    }

    /// <summary>
    /// Something changed to do with flight situation
    /// </summary>
    private void OnSituationChanged(object sender, EventArgs e)
    {
      Refresh();
    }

    /// <summary>
    /// When the GPS device is closed, we stop recalculating penetrations
    /// </summary>
    private void OnGpsDeviceStateChanged(object sender, EventArgs e)
    {
      if(!gpsServices.IsDeviceOpen)
      {
        updateTimer.Stop();
        if(cancellationTokenSource != null)
          cancellationTokenSource.Cancel();
        cancellationTokenSource = null;
        Results = null;
      }
    }

    /// <summary>
    /// Something happened to change the input to the calculations (airspace or options)
    /// </summary>
    private void OnInputDataChanged(object sender, EventArgs e)
    {
      // Airspace, NOTAM or option changes only schedule a recalculation while a GPS device is
      // open.
      if(gpsServices.IsDeviceOpen)
        updateTimer.IsEnabled = true;
    }

    /// <summary>
    /// Navigation data has changed
    /// </summary>
    private void OnNavigationDataChanged(object sender, EventArgs e)
    {
      // Partial fixes are ignored. Vertical speed may be NaN here, because Refresh treats it as
      // zero.
      if(float.IsNaN(navigationData.Altitude) || float.IsNaN(navigationData.Track) || float.IsNaN(navigationData.Speed) || !EarthPosition.IsValid(navigationData.Position))
        return;

      // Track whether we need to update since our last calculation
      bool shouldUpdate = false;

      // No previous result exists, so there are no legs to compare against.
      if(Results == null)
      {
        // If we haven't done a calculation before, start one straight away if we aren't doing one now
        if(cancellationTokenSource == null)
          Refresh();

        // Don't schedule another one - if we are busy doing one, we'll reschedule afterwards if necessary
        return;
      }

      // If we have strayed off the calculated leg, or gone a quarter of the way along it, recalculate straight away
      InFlightParameters parameters = (InFlightParameters)Results.Parameters;
      // Legs[1] is the leg ahead. Legs[0] is the short buffer behind.
      CourseBase leg = parameters.Legs[1];
      double leftTrigger = Math.Abs(GreatCircle.CalculateCrossTrackErrorWithDistance(leg.Start, leg.Finish, navigationData.Position, out double xTrackDistance));

      // For example, on a 24-mile leg, passing 6 miles along it triggers an immediate refresh, as
      // does straying more than 0.25 off it.
      if(leftTrigger > 0.250 || xTrackDistance >= leg.Distance * 0.25)
      {
        // If a calculation is already running, none is started here.
        if(cancellationTokenSource == null)
          Refresh();
        return;
      }

      // Check track
      if(Math.Abs(BearingUtilities.GetDifference(parameters.Track, navigationData.Track)) >= 3)
        shouldUpdate = true;

      // Check altitude
      if(Math.Abs(parameters.Altitude - navigationData.Altitude) >= 200)
        shouldUpdate = true;

      // Check speed
      if(Math.Abs(parameters.Speed - navigationData.Speed) >= 15)
        shouldUpdate = true;

      // Check VS
      if(Math.Abs(parameters.VerticalSpeed - navigationData.VerticalSpeed) >= 100)
        shouldUpdate = true;

      // If something changed, reschedule another calculation after a suitable delay, but don't shedule another one if it's already scheduled
      if(shouldUpdate)
        updateTimer.IsEnabled = true;
    }

    /// <summary>
    /// Penetration calculation refresh after delay
    /// </summary>
    private void OnUpdateTimerTick(object sender, EventArgs e)
    {
      // Stopped first so that one schedule gives exactly one refresh.
      updateTimer.Stop();
      Refresh();
    }

    /// <summary>
    /// Fire the ResultsChanged event
    /// </summary>
    protected virtual void OnResultsChanged(EventArgs e)
    {
      ResultsChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Do real-time penetration calculations
    /// </summary>
    private async void Refresh()
    {
      // If another navigation calculation is in progress then it will no longer reflect our input, so cancel it
      updateTimer.Stop();

      // The cancelled run's continuation sees its own token cancelled and discards its results.
      if (cancellationTokenSource != null)
        cancellationTokenSource.Cancel();

      // If we don't have valud input, we are done
      if(!EarthPosition.IsValid(navigationData.Position) || float.IsNaN(navigationData.Altitude) || float.IsNaN(navigationData.Track) || float.IsNaN(navigationData.Speed) || situationService.Situation == FlightSituation.Stopped)
      {
        // An invalid fix or a stopped aircraft clears the results, and ResultsChanged fires when
        // they were not already null.
        Results = null;
        return;
      }

      // An unknown vertical speed is taken as level flight.
      float verticalSpeed = float.IsNaN(navigationData.VerticalSpeed) ? 0 : navigationData.VerticalSpeed;
      InFlightParameters parameters = new InFlightParameters(dataManager, navigationData.Track, navigationData.Speed, navigationData.Altitude, verticalSpeed, navigationData.Position);
      PenetrationCalculation calculation = new PenetrationCalculation(parameters, dataManager.TerrainElevation, thresholdOptions);

      // Do the calculation on a worker thread
      CancellationTokenSource cancellationSource = new CancellationTokenSource();
      // The field tracks the newest run. The local copy lets this run's continuation tell whether
      // it is still the newest.
      cancellationTokenSource = cancellationSource;

      // This continues on the caller's synchronization context, so the field updates below happen
      // there.
      PenetrationCalculationResults results = await Task.Run(() => calculation.CalculateSync(cancellationSource.Token));

      // Continuation
      if(cancellationTokenSource == cancellationSource)
        cancellationTokenSource = null;

      // Results from a superseded or cancelled run are never published.
      if(cancellationSource.Token.IsCancellationRequested || results == null)
        return;

      Results = results;
    }

    public PenetrationCalculationResults Results
    {
      get
      {
        return results;
      }
      private set
      {
        // The event fires only when the reference changes, so setting null twice raises it once.
        if(value != results)
        {
          results = value;
          OnResultsChanged(EventArgs.Empty);
        }
      }
    }
  }
}
