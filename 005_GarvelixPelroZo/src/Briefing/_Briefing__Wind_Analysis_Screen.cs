/*
 * Lets the user compare cruising altitudes for the current journey and pick one.
 * JourneyWindAnalysis derives a range of thousand-foot altitudes from terrain along the legs and
 * the aircraft's service ceiling. It then models a temporary copy of the journey at each altitude
 * and records, in a WindAnalysisModel, either the time and fuel or why no result exists.
 * WindAnalysisScreen computes that range once in its constructor. While shown, it registers each
 * altitude with the atmospheric model and rebuilds its HTML on forecast changes; a row's setLevel
 * link applies that altitude to the real journey.
 */
using System;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
  class WindAnalysisScreen : SimpleWebViewController, IDesiredPCWindowSize
  {
    Journey journey;
    AtmosphericModelManager atmosphericModel;
    TerrainElevationProvider terrain;
    JourneyWindAnalysis windAnalysis;

    /// <summary>
    /// The altitude range is computed once here, from the legs as they are now, and reused on every
    /// later appearance.
    /// </summary>
    public WindAnalysisScreen(Journey journey, AtmosphericModelManager atmosphericModel, TerrainElevationProvider terrain)
    {
      this.journey = journey;
      this.atmosphericModel = atmosphericModel;
      this.terrain = terrain;

      this.Title = LanguageStrings.ButtonWindAnalysis2;
      windAnalysis = JourneyWindAnalysis.FromJourney(journey, terrain);
    }

    public override System.Drawing.Size GetDesiredFloatingSize(WindowShowMethod showMethod)
    {
      return new System.Drawing.Size((int)ScaledRendering.MM(120), (int)ScaledRendering.MM(150));
    }

    /// <summary>
    /// Only setLevel is handled; its parameters are the level text that GenerateHtmlParts wrote
    /// with ToPlainString.
    /// </summary>
    protected override void OnWebViewCommand(string command, string parameters, System.Drawing.PointF point)
    {
      if (command == "setLevel")
      {
        VerticalPosition level = VerticalPosition.Parse(parameters);
        this.SetLevel(level);
      }
    }

    /// <summary>
    /// Closes the screen, then in one bulk change sets the journey level and resets each leg's own
    /// level to VerticalPosition.SeaLevel, before confirming with a message.
    /// </summary>
    void SetLevel(VerticalPosition level)
    {
      this.Close();
      journey.BeginBulkChanges();
      journey.Level = level;
      foreach (RhumbLineLeg leg in journey.Legs)
      {
        leg.Level = VerticalPosition.SeaLevel;
      }
      journey.EndBulkChanges();

      string message = "The altitude for your journey has been set to " + FormattingOptions.Default.FormatLevel(level, true, true, true);
      UserInterfaceServices.Instance.ShowMessage(message);
    }

    /// <summary>
    /// Registers, inside one bulk change, the same 1000-foot steps that RunModels evaluates; e.g.
    /// 3000 to 6000 gives 3000, 4000, 5000 and 6000. It then listens for forecast changes so the
    /// list is rebuilt when new data arrives.
    /// </summary>
    public override void OnAppearing()
    {
      base.OnAppearing();
      atmosphericModel.Requirements.BeginBulkChanges();
      for (int alt = windAnalysis.MinimumAltitude; alt <= windAnalysis.MaximumAltitude; alt += 1000)
      {
        atmosphericModel.Requirements.RegisterLevelRequirement(VerticalPosition.Altitude(alt));
      }
      atmosphericModel.Requirements.EndBulkChanges();
      atmosphericModel.ForecastDataChanged += OnDependentItemChanged;
      PopulateHtml();
    }

    /// <summary>
    /// Detaches the handler attached in OnAppearing, so a hidden screen no longer rebuilds its
    /// HTML.
    /// </summary>
    public override void OnDisappeared()
    {
      atmosphericModel.ForecastDataChanged -= OnDependentItemChanged;
      base.OnDisappeared();
    }

    void PopulateHtml()
    {
      string documentHtml = HtmlOutput.CreateHtmlDocument(this.GenerateHtmlParts(), false);
      this.LoadHtmlString(documentHtml, true, true);
    }

    HtmlParts GenerateHtmlParts()
    {
      StringBuilder body = new StringBuilder();
      body.AppendLine("<div class=\"sections\">");

      body.AppendLine("<div class=\"panel infopanel\">" + HtmlOutput.HtmlEncode(LanguageStrings.HelpFindBestAltitude) + "</div>");
      
      // Every altitude is modelled again each time the HTML is built, including after each
      // forecast change.
      WindAnalysisModel[] models = windAnalysis.RunModels(atmosphericModel);


      // Find the lowest fuel and time
      double lowestFuel = double.MaxValue;
      double lowestTime = double.MaxValue;
      WindAnalysisModel bestFuel = null;
      WindAnalysisModel bestTime = null;
      // Only successful models compete. The strict < keeps the first of equal values, and one
      // model can win both.
      foreach (WindAnalysisModel model in models)
      {
        if (model.Result == WindAnalysisModelResult.Success)
        {
          var time = model.Time;
          if (time.TotalHours < lowestTime)
          {
            time = model.Time;
            lowestTime = time.TotalHours;
            bestTime = model;
          }
          if (model.Fuel < lowestFuel)
          {
            lowestFuel = model.Fuel;
            bestFuel = model;
          }
        }
      }

      body.AppendLine("<div class=\"verticalbuttonstrip verticalkeyvaluestrip\" style=\"margin-left: 0.5em; margin-right: 0.5em\">");
      foreach (WindAnalysisModel model in models)
      {
        body.Append("<a class=\"button keyvaluelayout");
        // Best-fuel and best-time rows get the same bestentry highlight; with no successful model
        // both are null and no row is marked.
        if (model == bestFuel || model == bestTime)
        {
          body.Append(" bestentry");
        }
        // The link carries the level as plain text, which OnWebViewCommand parses back with
        // VerticalPosition.Parse.
        body.Append("\" href=\"ios:setLevel(" + model.Level.ToPlainString() + ")\">");
        body.Append("<div class=\"key\">" + FormattingOptions.Default.FormatLevel(model.Level, true, true, true) + "</div>");
        body.Append("<div class=\"value\">");
        switch (model.Result)
        {
          case WindAnalysisModelResult.NotAvailable:
            body.Append(HtmlOutput.HtmlEncode(LanguageStrings.StatusNotAvailable));
            break;

          case WindAnalysisModelResult.IncompleteForecast:
            body.Append(HtmlOutput.HtmlEncode("Incomplete Forecast"));
            break;

          case WindAnalysisModelResult.CannotReachAltitude:
            body.Append(HtmlOutput.HtmlEncode(LanguageStrings.NoticeCannotReachAltitude));
            break;

          case WindAnalysisModelResult.Success:
            // Only successful rows show time and fuel, with the fuel formatted by the trip's
            // aircraft.
            string text = FormattingOptions.Default.FormatTimeSpan(model.Time) + ", " + this.journey.Trip.Aircraft.FormatFuel(model.Fuel);
            body.Append(HtmlOutput.HtmlEncode(text));
            break;
        }
        body.Append("</div>");
        body.AppendLine("</a>");
      }
      body.AppendLine("</div>");
      body.AppendLine("</div>");

      HtmlParts parts = new HtmlParts(this.Title, windAnalysisCss, body.ToString());
      parts.EmbeddedStylesheets = new string[] { "general.css", "buttons.css" };
      parts.NoBorder = true;
      return parts;
    }

    static readonly string windAnalysisCss =
@"<style>
.bestentry
{
    background-color: #DCF6DA;
}
</style>
";

    void OnDependentItemChanged(object sender, EventArgs e)
    {
      PopulateHtml();
    }
  }

  class JourneyWindAnalysis
  {
    private JourneyWindAnalysis(Journey journey, int minimumAltitude, int maximumAltitude)
    {
      this.Journey = journey;
      this.MinimumAltitude = minimumAltitude;
      this.MaximumAltitude = maximumAltitude;
    }

    public Journey Journey { get; private set; }
    public int MinimumAltitude { get; private set; }
    public int MaximumAltitude { get; private set; }

    /// <summary>
    /// Samples each leg with GetPositions(0.05) and keeps the lowest of the per-position maximum
    /// terrain elevations, ignoring NaN values.
    /// </summary>
    public static JourneyWindAnalysis FromJourney(Journey journey, TerrainElevationProvider terrainElevation)
    {
      int minimumTerrain = int.MaxValue;
      foreach (var leg in journey.Legs)
      {
        foreach (var pos in leg.GetPositions(0.05))
        {
          var elevation = terrainElevation.GetMaximumElevationFeet(pos);
          if (!float.IsNaN(elevation))
          {
            minimumTerrain = Math.Min(minimumTerrain, (int)elevation);
          }
        }
      }

      // Rounds up to whole thousands, with at least 1000 and at most 25000. For example, terrain
      // of 1234 ft gives 2000 and a service ceiling of 14500 gives 15000. If the minimum ends
      // above the maximum, the range is empty and RunModels returns no models.
      int minimum = Math.Max((int)Math.Ceiling(minimumTerrain / 1000d) * 1000, 1000);
      int maximum = Math.Min((int)Math.Ceiling(journey.Trip.Aircraft.ServiceCeiling / 1000d) * 1000, 25000);

      return new JourneyWindAnalysis(journey, minimum, maximum);
    }

    /// <summary>
    /// Builds a temporary journey in the same trip, copying the start, cruise profile, takeoff time
    /// and each leg's finish and cruise profile. It sets that journey to each altitude in turn and
    /// classifies its flight model. The temporary journey is removed again before the bulk change
    /// ends.
    /// </summary>
    public WindAnalysisModel[] RunModels(AtmosphericModelManager atmosphericModel)
    {
      Journey.Trip.BeginBulkChanges();
      Journey temp = Journey.Trip.CreateJourney(null, false);
      temp.Start.SetPosition(Journey.Start.Position, Journey.Start.WaypointType);
      temp.CruiseProfile = Journey.CruiseProfile;
      temp.TakeoffTime = Journey.TakeoffTime;

      foreach (RhumbLineLeg leg in Journey.Legs)
      {
        RhumbLineLeg copy = new RhumbLineLeg(new Turningpoint(leg.Finish.Position, leg.Finish.WaypointType));
        copy.CruiseProfile = leg.CruiseProfile;
        temp.Legs.Add(copy);
      }

      var list = new System.Collections.Generic.List<WindAnalysisModel>();
      for (int alt = this.MinimumAltitude; alt <= this.MaximumAltitude; alt += 1000)
      {
        temp.Level = VerticalPosition.Altitude(alt);
        // No model gives NotAvailable, missing wind data gives IncompleteForecast, and a model
        // that never reaches the altitude gives CannotReachAltitude; only the remaining case
        // records time and fuel.
        if (temp.Model == null)
        {
          list.Add(new WindAnalysisModel(temp.Level, WindAnalysisModelResult.NotAvailable));
        }
        else if (temp.Model.WindDataMissing)
        {
          list.Add(new WindAnalysisModel(temp.Level, WindAnalysisModelResult.IncompleteForecast));
        }
        else
        {
          if (!ReachesAltitude(temp.Model, alt))
          {
            list.Add(new WindAnalysisModel(temp.Level, WindAnalysisModelResult.CannotReachAltitude));
          }
          else
          {
            list.Add(new WindAnalysisModel(temp.Level, WindAnalysisModelResult.Success) { Time = temp.TotalTime, Fuel = temp.TotalFuel });
          }
        }
      }
      Journey.Trip.RemoveJourney(temp);
      Journey.Trip.EndBulkChanges();

      return list.ToArray();
    }

    /// <summary>
    /// True as soon as any linear entry is at or above the altitude; a model with no entries gives
    /// false.
    /// </summary>
    static bool ReachesAltitude(FlightModel model, int altitude)
    {
      foreach (FlightModelPositionEntry entry in model.LinearEntries)
      {
        if (entry.Altitude >= altitude)
        {
          return true;
        }
      }
      return false;
    }
  }

  /// <summary>
  /// Holds one altitude's outcome; Time and Fuel are set only for Success and otherwise keep their
  /// default values.
  /// </summary>
  class WindAnalysisModel
  {
    public WindAnalysisModel(VerticalPosition level, WindAnalysisModelResult result)
    {
      Level = level;
      Result = result;
    }

    public VerticalPosition Level { get; private set; }

    public WindAnalysisModelResult Result { get; private set; }

    public TimeSpan Time { get; set; }

    public double Fuel { get; set; }
  }
}
