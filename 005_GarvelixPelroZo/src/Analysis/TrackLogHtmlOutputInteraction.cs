/*
 * Builds an HTML page for one saved flight log and acts on the command strings that page sends
 * back. GenerateHtml renders the log's page body and wraps it in a full document.
 * HandleBrowserCommand splits each "name(arg)" string and dispatches to exploring the log, KML
 * export, a debriefing pack, sharing or deletion. The data manager, options and current log are
 * held as fields. ReplaceFlightLog swaps the log, so later pages and commands use the new one.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using Android.Net;
using Android.OS;
using AndroidX.Activity;
using DA = Garvelix.Aviation;
using SavedFlightLog = Garvelix.PelroZo.Analysis.SavedFlightLog;
using Garvelix.PelroZo.Briefing;
using Uri = Android.Net.Uri;

namespace Garvelix.PelroZo.Analysis
{
	class TrackLogHtmlOutputInteraction
	{
		DA.DataManager dataManager;
		Options options;
		SavedFlightLog flightLog;

		public TrackLogHtmlOutputInteraction( DA.DataManager dataManager, Options options, SavedFlightLog flightLog )
		{
			this.dataManager = dataManager;
			this.options = options;
			this.flightLog = flightLog;
		}

		/// <summary>
		/// Only the reference changes; a page already generated is not rebuilt here.
		/// </summary>
		public void ReplaceFlightLog( SavedFlightLog log )
		{
			this.flightLog = log;
		}

		public void HandleBrowserCommand( string command )
		{
            // Strings that do not end in ')' or contain no '(' are ignored silently.
            if( !command.EndsWith( ")" ) || command.IndexOf( '(' ) == -1 )
                return;

            // The argument is the text between the first '(' and the final ')'. For example,
            // "export(1)" yields command "export" and argument "1".
            string arg = command.Substring( command.IndexOf( '(' ) + 1 );
            arg = arg.Substring( 0, arg.Length - 1 );
            command = command.Substring( 0, command.IndexOf( '(' ) );

            // The page's other commands have no screen in this program: edit and merge (merge is
            // not offered here), and Fly-Through in Google Earth.
            ApplicationEnvironment environment = (ApplicationEnvironment)dataManager.Host;
            if( command == "exploreSkyDemon" )
            {
                UserInterfaceHelpers.CloseModal();
                environment.Interface.MainScreen.ExploreFlightLog( flightLog );
            }
            else if( command == "exploreGoogleEarth" )
            {
                // The KML is written to memory first so it can be passed on as a string.
                using( var stream = new System.IO.MemoryStream() )
                {
                    IO.KmlFileImportExport.ExportFlightLog( flightLog, stream, ApplicationEnvironment.ProductName );
                    // Read back as text without the byte order mark, which the KML file is written with again.
                    stream.Position = 0;
                    AirfieldHtmlOutput.LaunchTemporaryKmlFile( new System.IO.StreamReader( stream ).ReadToEnd(), environment.Interface, System.Drawing.PointF.Empty );
                }
            }
            else if( command == "createDebriefingPack" )
            {
                UserInterfaceHelpers.PushOnStack( new DebriefingPackScreen( environment, flightLog ) );
            }
            else if( command == "export" )
            {
                // The sharing intent is wrapped in a chooser titled with the send-by-email text.
                environment.Interface.StartActivity( Intent.CreateChooser( LogSharing.CreateSharingIntent( flightLog, dataManager, options ), Properties.LanguageStrings.ButtonSendByEmail ) );
            }
            else if( command == "delete" )
            {
                // Deletion runs only after a yes answer. The modal closes only if the file was
                // actually deleted, so a failed delete leaves the page open.
                UserInterfaceServices.Instance.ShowYesNo( string.Format( Properties.LanguageStrings.NoticeConfirmDelete, SavedFlightLog.TrimFilename( flightLog.Filename ) ), delegate
                {
                    if( DA.FileSystem.TryDeleteFile( flightLog.Filename ) )
                        UserInterfaceHelpers.CloseModal();
                } );
            }
		}

		public string GenerateHtml( int imageWidth )
		{
			// The image width is passed through unchanged to the track log renderer.
			HtmlParts body = TrackLogHtmlOutput.GenerateHtmlOutput( this.flightLog, false, this.dataManager, this.options, imageWidth );
			return HtmlOutput.CreateHtmlDocument( body, false );
		}
    }
}
