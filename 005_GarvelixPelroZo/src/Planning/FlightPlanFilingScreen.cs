/*
 * Shows a progress screen that fills its bar on a timer and then files the flight plan once. The
 * timer raises Progress by 0.01 every 35 ms, about 3.5 seconds in all, and when it reaches 1.0 it
 * stops itself and starts the asynchronous submission. The filing flag keeps the submission from
 * starting a second time, Cancel is disabled while it runs, and the result is shown on the screen
 * or, if the screen was dismissed, as a message.
 */
using System;
using System.IO;
using System.Net.Http;

using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Planning
{
    internal class FlightPlanFilingScreen : Garvelix.PelroZo.UI.ProgressViewController
    {
        FlightplanSubmission submission;
        string journeyDescription;
        IndependentTimer updateTimer;
        bool filing = false;
        
        public FlightPlanFilingScreen(FlightplanSubmission submission, string journeyDescription)
        {
            this.submission = submission;
            this.journeyDescription = journeyDescription;
            Title = LanguageStrings.WindowFlightplan;
            updateTimer = new IndependentTimer(TimeSpan.FromMilliseconds(35));
            updateTimer.Tick += OnUpdateTimerTick;
        }

        async void OnUpdateTimerTick(object sender, EventArgs e)
        {
            // Once the screen is dismissed before filing starts, the timer stops and no submission
            // is made.
            if (Dismissed)
            {
                updateTimer.Stop();
                return;
            }

            if (Progress < 1.0f)
            {
                Progress += 0.01f;
            }
            else if (Progress >= 1.0f)
            {
                updateTimer.Stop();
            }

            // Progress can only reach 1.0 after the timer has been stopped in the same tick, and
            // filing is set before the await, so submission.File is called once.
            if (Progress >= 1.0f && !filing)
            {
                Status = LanguageStrings.StatusFlightplanFilingPlan;
                filing = true;
                CancelEnabled = false;
                try
                {
                    await submission.File(journeyDescription);
                    ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.FiledFlightplan);
                    // The screen may have been dismissed during the await, so the outcome is shown
                    // as a plain message instead of on this screen.
                    if (Dismissed)
                    {
                        UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeFlightplanSubmitted2);
                    }
                    else
                    {
                        ShowFinishedWithSuccess(LanguageStrings.NoticeFlightplanSubmitted2);
                    }
                }
                catch (Exception ex)
                {
                    if (Dismissed)
                    {
                        UserInterfaceServices.Instance.ShowMessage(ex.Message);
                    }
                    else
                    {
                        ShowFinishedWithError(ex.Message);
                    }
                }
                finally
                {
                    CancelEnabled = true;
                }
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            updateTimer.IsEnabled = true;
            Status = LanguageStrings.StatusFlightplanContactingServer;
            ProgressVisible = true;
        }
    }
}
