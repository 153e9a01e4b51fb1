/*
 * Gathers pilot details, departure time, persons on board and search-and-rescue equipment before a
 * flight plan is filed, then hands off to the form screen or the addressing screen. The
 * constructor builds a preliminary plan from the selected journey to seed its fields. OnAppearing
 * fetches the credit count once, and only then creates the header label and fills the table. Edits
 * to DepartureTime and PersonsOnBoard, and option changes, go through NotifyPropertyChanged into
 * UpdateNextButton, the only method here that can enable Continue. On Continue a fresh plan is
 * generated with the edited time and head count, then routed by its completeness.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
  /// <summary>
  /// Implements a shared form preparation / flight planning screen for Android.
  /// </summary>
  class FlightPlanPrepScreen : SimpleTableViewController
  {
    private ApplicationEnvironment environment;
    private FlightplanSubmission submission;
    private DateTime departureTime;
    private int personsOnBoard;
    /// <summary>
    /// Built once in the constructor to seed the editable values and the equipment objects shown in
    /// the search-and-rescue rows. It is also the plan passed to RecordDefaults.
    /// </summary>
    private FlightPlan dummyFlightPlan;
    private Dinghies dinghies;
    private EmergencyRadio emergencyRadio;
    private SurvivalEquipment survivalEquipment;
    private LifeJackets lifeJackets;
    private bool showFullForm;
    private bool fullFormOptionAvailable;
    /// <summary>
    /// -1 also gates the whole screen: PopulateCore adds no rows and UpdateNextButton reports a
    /// pending request until a query succeeds. After a failure it stays -1, so the next OnAppearing
    /// queries again.
    /// </summary>
    private int creditCount = -1; // We haven't querried the credits.
    /// <summary>
    /// Created only after a successful credit query; UpdateNextButton writes its status message
    /// here.
    /// </summary>
    private TextView creditsLabel;

    /// <summary>
    /// Creates a form preparation / flight planning screen.
    /// </summary>
    public FlightPlanPrepScreen(ApplicationEnvironment environment)
    {
      this.environment = environment;
      Journey journey = environment.Trip.SelectedJourney;
      // The plan is built with the current options, so the fields start from the exporter's values
      // for this journey.
      this.dummyFlightPlan = FlightPlanExporter.CreateFlightPlan(environment.DataManager, environment.Trip.SelectedJourney, environment.PlanningServices.PenetrationCalculation.Results, environment.Options.FlightPlanGenerationOptions);

      // MinValue means the exporter supplied no departure time, so the exporter's default is used
      // and the time check in UpdateNextButton compares a real value.
      if (this.dummyFlightPlan.DepartureTime == DateTime.MinValue)
      {
        this.dummyFlightPlan.DepartureTime = FlightPlanExporter.GetDefaultFlightTime();
      }

      dinghies = this.dummyFlightPlan.Dinghies;
      emergencyRadio = this.dummyFlightPlan.EmergencyRadio;
      survivalEquipment = this.dummyFlightPlan.SurvivalEquipment;
      lifeJackets = this.dummyFlightPlan.LifeJackets;

      departureTime = this.dummyFlightPlan.DepartureTime;
      personsOnBoard = this.dummyFlightPlan.PersonsOnBoard;

      this.Title = LanguageStrings.WindowPrepareFlightplan;

      string text;
      // Evaluated once, on the preliminary plan. The Show Full Form switch is offered only when
      // this plan already passes, because an incomplete plan goes to the full form on Continue
      // anyway.
      this.fullFormOptionAvailable = this.dummyFlightPlan.IsCompleteAndReady(out text);

      // The submission's FlightPlan is assigned only in OnNextButtonClick, just before either
      // follow-on screen receives this submission.
      this.submission = new FlightplanSubmission(environment.InternetConnectivity, null, environment.PlanningServices.PenetrationCalculation.Results, environment.Options.FlightPlanGenerationOptions);

      this.RightButton = new UI.TableViewButton(
        LanguageStrings.ButtonContinue,
        new EventHandler(OnNextButtonClick));

      // Stays disabled until UpdateNextButton passes every check.
      RightButton.Enabled = false;
    }

    private void OnOptionsButtonClicked(object sender, EventArgs e)
    {
      UserInterfaceHelpers.PushOnStack(
        new FlightPlanGenerationOptionsScreen(this.environment.Options.FlightPlanGenerationOptions));
    }

    public async override void OnAppearing()
    {
      base.OnAppearing();

      // Paired with the removal in OnDisappearing, so the handler is attached once per appearance.
      this.environment.Options.FlightPlanGenerationOptions.OptionsChanged += OnFlightPlanGenerationOptionsChanged;

      // Only an appearance without a known count queries the server; later appearances keep the
      // cached count.
      if (this.creditCount == -1)
      {
        this.Busy = true;
        try
        {
          this.creditCount = await FlightplanSubmission.GetCreditCount(environment.InternetConnectivity);
          // The header must exist before UpdateNextButton runs, because that method writes its
          // message into creditsLabel.
          this.CreateHeaderLabel();
          this.Populate();
          UpdateNextButton();
        }
        catch (Exception ex)
        {
          string error = "There was a problem connecting to our server to check your credits. Make sure you have an active internet connection then try again. {0}";
          // With creditCount still -1 the screen has no rows. The message, with the exception text
          // in {0}, is set as EmptyText.
          this.EmptyText = string.Format(error, ex.Message);
        }
        finally
        {
          this.Busy = false;
        }
        
      } 
    }

    private void CreateHeaderLabel()
    {
      // Twice the standard padding, applied to all four sides.
      float padding = UIElementSize.StandardPadding * 2; // Give it horizontal padding.
      this.creditsLabel = new TextView(base.Context);
      this.creditsLabel.Text = LanguageStrings.StatusRequestingCreditCount;
      this.creditsLabel.Gravity = GravityFlags.Center;
      this.creditsLabel.SetPadding((int)padding, (int)padding, (int)padding, (int)padding);
      this.creditsLabel.SetTextColor(Android.Graphics.Color.Argb(255, 96, 96, 96));
      // A white shadow of radius 1, offset one unit upward behind the grey text.
      this.creditsLabel.SetShadowLayer(1.0f, 0.0f, -1.0f, Android.Graphics.Color.White);
      this.creditsLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 15f);

      this.HeaderView = this.creditsLabel;
    }

    public override void OnDisappearing()
    {
      this.environment.Options.FlightPlanGenerationOptions.OptionsChanged -= OnFlightPlanGenerationOptionsChanged;
      base.OnDisappearing();
    }

    private void OnFlightPlanGenerationOptionsChanged(object sender, EventArgs e)
    {
      // An option change is handled like a field edit: revalidate and refresh the header message.
      this.NotifyPropertyChanged();
    }

    private void OnNextButtonClick(object sender, EventArgs e)
    {
      // The preliminary plan goes to RecordDefaults. After that, a new plan is generated from the
      // current options and this screen's edited values.
      environment.Options.FlightPlanGenerationOptions.RecordDefaults(dummyFlightPlan);
      this.submission.FlightPlan = GenerateFlightPlan();

      string departureName = environment.Trip.SelectedJourney.ToString(environment.DataManager.WaypointManager);

      string errorText;
      // The full form opens either because the user asked for it or because the generated plan
      // fails IsCompleteAndReady. Otherwise the plan skips straight to addressing.
      if (this.ShowFullForm || this.submission.FlightPlan.IsCompleteAndReady(out errorText) == false)
      {
        // Flight plan has errors so go to form screen.
        UserInterfaceHelpers.PushOnStack(
          new FlightPlanFormScreen(this.submission.FlightPlan, departureName, this.submission, environment.Options.FlightPlanGenerationOptions, this.creditCount));
      }
      else
      {
        // Flight-plan is valid so go to addressing screen.
        UserInterfaceHelpers.PushOnStack(
          new FlightPlanAddressingScreen(this.submission, departureName));
      }
    }
	
	/// <summary>
	/// Builds a new plan from the journey and current options on every call, then overlays the
	/// departure time and persons on board edited here.
	/// </summary>
	private FlightPlan GenerateFlightPlan()
	{
	  FlightPlan fp = FlightPlanExporter.CreateFlightPlan(
        environment.DataManager,
        environment.Trip.SelectedJourney,
        environment.PlanningServices.PenetrationCalculation.Results,
        environment.Options.FlightPlanGenerationOptions);

      fp.DepartureTime = DepartureTime;
      fp.PersonsOnBoard = PersonsOnBoard;
	  return fp;
	}

    protected override TableViewItemSource PopulateCore()
    {
      List<TableViewCategory> superCategory = new List<TableViewCategory>();
      List<TableViewItem> items = new List<TableViewItem>();

      // Rows appear only once the credit count is known; until then an empty source is returned.
      if (this.creditCount != -1)
      {
        // Add aircraft details.
        items.Add(new TableViewBoundTextFieldItem(
          LanguageStrings.LabelPilotName, 
          this.environment.Options.FlightPlanGenerationOptions, 
          "PilotName")
        {
          MakeUppercase = true,
        });
        // Bound by property name to the shared options, so edits write to PilotTelephone, which
        // UpdateNextButton checks for length and a leading plus sign.
        items.Add(new TableViewBoundTextFieldItem(
          LanguageStrings.LabelTelephone, 
          this.environment.Options.FlightPlanGenerationOptions, 
          "PilotTelephone")
        {
          LiveEdit = true,
        });
        ((TableViewBoundTextFieldItem)items[items.Count - 1]).InputType = InputTypes.ClassPhone;
        // Add departure time
        items.Add(new TableViewBoundDateTimeItem(SettingsScreen.TrimColon(LanguageStrings.LabelDepartureTime), this, "DepartureTime") { Style = TableCellLayout.Value1 });
        superCategory.Add(new TableViewCategory(null, items));

        // Add people on board
        items = new List<TableViewItem>();
        // Bound by name to this screen's PersonsOnBoard property, whose setter accepts 1 to 999
        // and throws outside that range.
        items.Add(new TableViewBoundStepperItem(SettingsScreen.TrimColon(LanguageStrings.LabelPeopleOnBoard), 1, 99, 1, this, "PersonsOnBoard"));

        // Add emergency radio
        items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.HeadingFlightplanEmergencyRadio), FlightPlanFormScreen.GetFriendlyEmergencyRadio(emergencyRadio)) { Style = TableCellLayout.Value1, Accessory = TableCellAccessory.RightArrow });
        // Detail text is computed during population, so it shows the equipment values as of the
        // last Populate.
        items[items.Count - 1].Clicked += new EventHandler(OnEmergencyRadioClicked);

        // Add survival equipment
        items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.HeadingFlightplanSurvivalEquipment), FlightPlanFormScreen.GetFriendlySurvivalEquipment(survivalEquipment)) { Style = TableCellLayout.Value1, Accessory = TableCellAccessory.RightArrow });
        items[items.Count - 1].Clicked += new EventHandler(OnSurvivalEquipmentClicked);

        // Add life jackets and dinghies
        items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.HeadingLifeJacketsDinghies), FlightPlanFormScreen.GetFriendlyLifeJacketsAndDinghies(lifeJackets, dinghies)) { Style = TableCellLayout.Value1, Accessory = TableCellAccessory.RightArrow });
        items[items.Count - 1].Clicked += new EventHandler(OnLifeJacketsDinghiesClicked);

        superCategory.Add(new TableViewCategory(
          LanguageStrings.HeadingSearchAndRescue,
          items));

        items = new List<TableViewItem>();
        
        // The switch writes ShowFullForm, whose setter does not trigger revalidation.
        if (this.fullFormOptionAvailable)
        {
          items.Add(new TableViewBoundSwitchItem(
            "Show Full Form",
            this,
            "ShowFullForm"));
        }

        items.Add(new TableViewItem("Other Options")
        {
          Accessory = TableCellAccessory.RightArrow,
        });
        items[items.Count - 1].Clicked += new EventHandler(OnOptionsButtonClicked);

        superCategory.Add(new TableViewCategory(
          LanguageStrings.HeadingAdvancedOptions,    
          items));
      }

      return new TableViewItemSource(superCategory);
    }
    
    void OnLifeJacketsDinghiesClicked(object sender, EventArgs e)
    {
      UserInterfaceHelpers.PushOnStack(FlightPlanFormScreen.CreateLifeJacketsDinghiesScreen(lifeJackets, dinghies));
    }

    void OnSurvivalEquipmentClicked(object sender, EventArgs e)
    {
      UserInterfaceHelpers.PushOnStack(FlightPlanFormScreen.CreateSurvivalEquipmentScreen(survivalEquipment));
    }

    void OnEmergencyRadioClicked(object sender, EventArgs e)
    {
      UserInterfaceHelpers.PushOnStack(FlightPlanFormScreen.CreateEmergencyRadioScreen(emergencyRadio));
    }

    void OnSubmissionBusyChanged(object sender, EventArgs e)
    {
      this.UpdateNextButton();
    }

    public DateTime DepartureTime
    {
      get { return this.departureTime; }
      set
      {
        // Equal values are ignored, so setting the same time does not trigger a revalidation.
        if (value != this.departureTime)
        {
          this.departureTime = value;
          this.NotifyPropertyChanged();
        }
      }
    }

    public int PersonsOnBoard
    {
      get { return this.personsOnBoard; }
      set
      {
        // Accepts 1 to 999. For example, 0 throws ArgumentException before any state changes.
        if (value < 1 || value > 999)
        {
          throw new ArgumentException("Persons on board is invalid.");
        }

        if (value != this.personsOnBoard)
        {
          this.personsOnBoard = value;
          this.NotifyPropertyChanged();
        }
      }
    }

    public bool ShowFullForm
    {
      get { return this.showFullForm; }
      set
      {
        // Read only in OnNextButtonClick, so no notification is raised.
        this.showFullForm = value;
      }
    }

    private void NotifyPropertyChanged()
    {
      this.UpdateNextButton();
    }

    private void UpdateNextButton()
    {
      // Disabled first, so if a later step throws, the button stays off.
      this.RightButton.Enabled = false;

      bool enabled = false;

      string message = null;

      // Checks run in order and only the first failing one sets the message.
      if (this.environment.Options.FlightPlanGenerationOptions.PilotName.Length == 0)
      {
        message = "Pilot name is missing.";
      }
      else if (this.environment.Options.FlightPlanGenerationOptions.PilotTelephone.Length < 8)
      {
        message = "Telephone is missing.";
      }
      else if (!this.environment.Options.FlightPlanGenerationOptions.PilotTelephone.StartsWith("+"))
      {
        message = "Telephone must start with a plus sign (+) followed by the country code.";
      }
      else if (this.DepartureTime < DateTime.UtcNow.AddMinutes(5) || this.DepartureTime > DateTime.UtcNow.AddDays(5))
      {
        message = "The departure time must be more than 5 minutes ahead but less than 5 days ahead.";
      }
      else if (this.creditCount == -1)
      {
        message = LanguageStrings.StatusRequestingCreditCount;
      }
      else if (this.creditCount < 1)
      {
        message = String.Format(LanguageStrings.LabelCreditCount, this.creditCount.ToString());
      }
      else
      {
        // Continue is enabled even for an incomplete plan; the message tells a complete plan apart
        // from one that will go to the full form.
        enabled = true;

        // A complete plan is regenerated on every validation pass that reaches this branch.
        FlightPlan fpClone = GenerateFlightPlan();

        string errorText;
        if (fpClone.IsCompleteAndReady(out errorText))
        {
          message = string.Format(LanguageStrings.NoticeFlightplanFilled, fpClone.AircraftIdentification);
        }
        else
        {
          message = LanguageStrings.NoticeFlightplanUnfilled;
        }
      }

      this.creditsLabel.Text = message;
      this.RightButton.Enabled = enabled;
    }

  }

}
