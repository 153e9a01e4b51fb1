/*
 * The step before filing: on first appearance it asks the FlightplanSubmission for its calculated
 * addresses and shows them, then enables the send button, which pushes FlightPlanFilingScreen. The
 * button stays disabled until the address request succeeds; a failure puts the error message in
 * EmptyText instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Environment = System.Environment;

namespace Garvelix.PelroZo.Planning
{
	class FlightPlanAddressingScreen : SimpleTableViewController
	{
		private FlightplanSubmission submission;
		private string journeyDescription;
		private bool requestedAddresses;

		public FlightPlanAddressingScreen(FlightplanSubmission submission, string journeyDescription)
		{
			this.submission = submission;
			this.journeyDescription = journeyDescription;

			Title = LanguageStrings.WindowFlightplanAddressing;
			RightButton = new TableViewButton(LanguageStrings.ButtonSendFlightplan, OnFileFlightplanClicked);
			RightButton.Enabled = false;
		}

		private void OnFileFlightplanClicked(object sender, EventArgs e)
		{
			TimeSpan howSoon = submission.FlightPlan.DepartureTime - DateTime.UtcNow;
			// Only ARO submissions departing within the hour ask for confirmation; a departure
			// already past gives a negative span and also asks. For example, 40.4 minutes away is
			// shown as 40.
			if (submission.SendingViaAro && howSoon.TotalHours < 1)
			{
				string message = string.Format(LanguageStrings.NoticeFlightplanShortNotice, Math.Round(howSoon.TotalMinutes).ToString("n0"));
				UserInterfaceServices.Instance.ShowYesNo(message, delegate
				{
					ProceedToFiling();
				});
			}
			else
			{
				ProceedToFiling();
			}
		}

		private void ProceedToFiling()
		{
			UserInterfaceHelpers.PushOnStack(new FlightPlanFilingScreen(submission, journeyDescription));
		}

		/// <summary>
		/// No categories are built; the screen's status is carried only by EmptyText.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();

			TableViewItemSource source = new TableViewItemSource(categories);

			return source;
		}

		public async override void OnAppearing()
		{
			base.OnAppearing();

			// The flag is set before awaiting, so later appearances, including after a failure,
			// never request again.
			if (!requestedAddresses)
			{
				requestedAddresses = true;
				Busy = true;

				try
				{
					await submission.GetCalculatedAddresses();

					EmptyText = GetReadyMessage();
					RightButton.Enabled = true;
				}
				catch (Exception ex)
				{
					EmptyText = ex.Message;
				}
				finally
				{
					Busy = false;
				}
			}
		}

		private string GetReadyMessage()
		{
			string addresses = string.Join(" ", submission.CalculatedAddresses);
			// Extra addresses, when present, go on their own line after the space-separated
			// calculated ones.
			if (submission.ExtraAddresses != null && submission.ExtraAddresses.Length > 0)
			{
				addresses = addresses + Environment.NewLine + string.Join(" ", submission.ExtraAddresses);
			}
			return string.Format(submission.SendingViaAro ? LanguageStrings.NoticeFlightplanReadyAro : LanguageStrings.NoticeFlightplanReadyExplicit, addresses);
		}
	}
}
