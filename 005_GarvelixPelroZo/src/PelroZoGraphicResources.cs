/*
 * Serves the program's embedded PNG images as lazily created, cached statics. Each getter checks
 * its private field, and on first use opens this assembly's manifest resource stream by the full
 * dotted resource name. It then decodes the image, stores it and returns that same object on every
 * later read. Three loaders are used: the System.Drawing Bitmap constructor, Image.FromStream
 * (directly or through LoadBundleImage, which swallows failures), and LoadAndroidBitmap, which
 * turns a decoded image into an Android.Graphics.Bitmap. Nothing is ever released or reset, so
 * callers share the cached instances and must not dispose them.
 */
using System.Drawing;

namespace Garvelix.PelroZo
{
    internal static class PelroZoGraphicResources
    {
        /// <summary>
        /// Each field backs exactly one getter below and holds null until that getter first
        /// succeeds. A failed load leaves it null, so the next read tries again.
        /// </summary>
        private static Image infoImage;
        private static Image warningImage;
        private static Image weatherIcon16;
        private static Image knifeForkImage;
        private static Bitmap feedbackIcon;
        private static Bitmap notesIcon;
        private static Bitmap emailIcon;
        private static Bitmap websiteIcon;
        private static Image georefButtonImage;
        private static Image businessFlyingClubImage;
        private static Image businessRestaurantImage;
        /// <summary>
        /// This field serves StartButtonImage, not a getter named after it, and holds
        /// startbutton.png.
        /// </summary>
        private static Image logo;
        private static Image flightPlanFileImage;
        private static Image wrenchIcon;
        private static Image binocularsIcon;
        private static Image thirdPartyDocumentsImage;
        private static Image aipsImage;
        private static Image checklistImage;
        private static Image chartValidImage;
        private static Image chartConstructionImage;
        private static Image monster1;
        private static Image monster2;
        private static Image monster3;
        private static Bitmap minusIcon;
        private static Bitmap plusIcon;
        private static Bitmap layersIcon;
        private static Bitmap moreIcon;
        private static Bitmap homeIcon;
        private static Bitmap gearIcon;
        private static Bitmap searchIcon;
        private static Bitmap downloadIcon;
        private static Image flyableIcon;
        private static Image rainfallIcon;
        private static Image closerLookButtonImage;
        private static Image pauseButton;
        private static Image playButton;
        /// <summary>
        /// From here on the fields hold Android bitmaps, filled through LoadAndroidBitmap rather
        /// than the System.Drawing loaders used for the fields above.
        /// </summary>
        private static Android.Graphics.Bitmap exitImage;
        private static Android.Graphics.Bitmap syncWithCloudImage;
        private static Android.Graphics.Bitmap documentBrowserImage;
        private static Android.Graphics.Bitmap openImage;
        private static Android.Graphics.Bitmap heatmapImage;
        private static Android.Graphics.Bitmap pencilImage;
        private static Android.Graphics.Bitmap logSummaryImage;
        private static Android.Graphics.Bitmap documentAircraftImage;
        private static Android.Graphics.Bitmap goFlyingImage;
        private static Android.Graphics.Bitmap animateIcon;
        private static Android.Graphics.Bitmap fuelImage;
        private static Android.Graphics.Bitmap folderImage;
        private static Android.Graphics.Bitmap newImage;
        private static Android.Graphics.Bitmap createImage;
        private static Android.Graphics.Bitmap editDocumentImage;
        private static Android.Graphics.Bitmap reverseImage;
        private static Android.Graphics.Bitmap flightDetailsImage;
        private static Android.Graphics.Bitmap briefingPackImage;
        private static Android.Graphics.Bitmap sendRouteByEmailImage;
        private static Android.Graphics.Bitmap flightplanImage;
        private static Android.Graphics.Bitmap saveImage;
        private static Android.Graphics.Bitmap saveAsImage;
        private static Android.Graphics.Bitmap documentImage;
        private static Android.Graphics.Bitmap documentChartImage;
        private static Android.Graphics.Bitmap documentApproachPlateImage;
        private static Android.Graphics.Bitmap documentTextImage;
        private static Android.Graphics.Bitmap ukFlag;
        private static Android.Graphics.Bitmap germanyFlag;
        private static Android.Graphics.Bitmap franceFlag;
        private static Android.Graphics.Bitmap italyFlag;
        private static Android.Graphics.Bitmap swedenFlag;
        private static Android.Graphics.Bitmap hungaryFlag;
        private static Android.Graphics.Bitmap spainFlag;
        private static Android.Graphics.Bitmap polandFlag;

        /// <summary>
        /// Called as each activity starts. The images load from this assembly on first use and do
        /// not depend on the activity, so there is nothing to set up for it.
        /// </summary>
        public static void Initialize(Android.Content.Context context)
        {
        }

        public static Image ChecklistImage
        {
            get
            {
                // The first read runs the Bitmap constructor on the resource stream. If the name
                // is not embedded, GetManifestResourceStream returns null and the constructor
                // throws. The exception reaches the caller, the field stays null and the next read
                // tries again.
                if (checklistImage == null)
                {
                    checklistImage = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.checklist.png"));
                }
                return checklistImage;
            }
        }

        public static Image AipsImage
        {
            get
            {
                if (aipsImage == null)
                {
                    // The resource name is matched exactly and case-sensitively, so aips.png must
                    // be embedded under this full dotted name, including the root namespace and
                    // the Resources segment.
                    aipsImage = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.aips.png"));
                }
                return aipsImage;
            }
        }

        public static Image ThirdPartyDocumentsImage
        {
            get
            {
                if (thirdPartyDocumentsImage == null)
                {
                    // The file name is all lower case while the property is PascalCase. Because
                    // the lookup is case-sensitive, this string must use the embedded file's case,
                    // not the property's.
                    thirdPartyDocumentsImage = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.thirdpartydocuments.png"));
                }
                return thirdPartyDocumentsImage;
            }
        }

        public static Image ChartConstructionImage
        {
            get
            {
                if (chartConstructionImage == null)
                {
                    // Loads chart_wrench_24.png, while ChartValidImage below loads chart_24.png.
                    // Each status keeps its own cached image.
                    chartConstructionImage = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.chart_wrench_24.png"));
                }
                return chartConstructionImage;
            }
        }

        public static Image ChartValidImage
        {
            get
            {
                if (chartValidImage == null)
                {
                    chartValidImage = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.chart_24.png"));
                }
                return chartValidImage;
            }
        }

        public static Image GeorefButtonImage
        {
            get
            {
                if (georefButtonImage == null)
                {
                    // The resource is georefbutton3.png, a name unlike the property's, so renaming
                    // the embedded file means editing this string as well.
                    georefButtonImage = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.georefbutton3.png"));
                }

                return georefButtonImage;
            }
        }

        /// <summary>
        /// Declared as Bitmap rather than Image, like the other icons typed Bitmap here, so callers
        /// get Bitmap members without a cast. The constructor already yields a Bitmap.
        /// </summary>
        public static Bitmap FeedbackIcon
        {
            get
            {
                if (feedbackIcon == null)
                {
                    feedbackIcon = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.feedback.png"));
                }

                return feedbackIcon;
            }
        }

        public static Bitmap NotesIcon
        {
            get
            {
                if (notesIcon == null)
                {
                    notesIcon = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.notes.png"));
                }

                return notesIcon;
            }
        }

        public static Bitmap WebsiteIcon
        {
            get
            {
                if (websiteIcon == null)
                {
                    websiteIcon = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.website.png"));
                }

                return websiteIcon;
            }
        }

        public static Bitmap EmailIcon
        {
            get
            {
                if (emailIcon == null)
                {
                    // This field is also what CallIcon returns, so the first read of either
                    // property loads email.png.
                    emailIcon = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.email.png"));
                }

                return emailIcon;
            }
        }

        public static Bitmap CallIcon
        {
            get
            {
                // Has no image or field of its own. It reads EmailIcon, so CallIcon and EmailIcon
                // return one and the same object.
                return PelroZoGraphicResources.EmailIcon;
            }
        }

        public static Image StartButtonImage
        {
            get
            {
                // The field is called logo but holds startbutton.png, so a search for the start
                // button image ends here rather than at a logo getter.
                if (logo == null)
                {
                    logo = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.startbutton.png"));
                }

                return logo;
            }
        }

        public static Image FlightPlanFileImage
        {
            get
            {
                if (flightPlanFileImage == null)
                {
                    // From here several getters use Image.FromStream instead of the constructor.
                    // FromStream picks the Image subclass from the data and also throws on a null
                    // stream, so a missing resource again leaves the field unset.
                    flightPlanFileImage = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.flightplanfile.png"));
                }

                return flightPlanFileImage;
            }
        }

        public static Image WrenchIcon
        {
            get
            {
                if (wrenchIcon == null)
                {
                    wrenchIcon = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.wrench.png"));
                }

                return wrenchIcon;
            }
        }

        public static Image BinocularsIcon
        {
            get
            {
                if (binocularsIcon == null)
                {
                    binocularsIcon = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.binoculars.png"));
                }

                return binocularsIcon;
            }
        }

        public static Image KnifeForkImage
        {
            get
            {
                if (knifeForkImage == null)
                {
                    // Loads knifefork.png from the plain Resources segment, not BusinessTypes, so
                    // it is a separate image and field from the business images below.
                    knifeForkImage = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.knifefork.png"));
                }

                return knifeForkImage;
            }
        }

        public static Image BusinessFlyingClubImage
        {
            get
            {
                if (businessFlyingClubImage == null)
                {
                    // The name carries a BusinessTypes segment shared only with
                    // BusinessRestaurantImage, so both strings change together if that segment
                    // does.
                    businessFlyingClubImage = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.BusinessTypes.flyingclub.png"));
                }

                return businessFlyingClubImage;
            }
        }

        public static Image BusinessRestaurantImage
        {
            get
            {
                if (businessRestaurantImage == null)
                {
                    businessRestaurantImage = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.BusinessTypes.restaurant.png"));
                }

                return businessRestaurantImage;
            }
        }

        public static Image InfoImage
        {
            get
            {
                if (infoImage == null)
                {
                    infoImage = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.info.png"));
                }

                return infoImage;
            }
        }

        public static Image WeatherIcon16
        {
            get
            {
                if (weatherIcon16 == null)
                {
                    // The property's 16 suffix has no counterpart in the resource, which is plain
                    // weather.png.
                    weatherIcon16 = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.weather.png"));
                }

                return weatherIcon16;
            }
        }

        public static Image WarningImage
        {
            get
            {
                if (warningImage == null)
                {
                    // Unlike InfoImage above, this name carries an Annotations segment.
                    warningImage = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.Annotations.warning.png"));
                }

                return warningImage;
            }
        }

        public static Image Monster1
        {
            get
            {
                if (monster1 == null)
                {
                    // LoadBundleImage returns null instead of throwing. A missing monster1.png
                    // therefore gives callers null, and because the field stays null, each later
                    // read repeats the failing lookup.
                    monster1 = LoadBundleImage("Garvelix.PelroZo.Resources.monster1.png");
                }

                return monster1;
            }
        }

        public static Image Monster2
        {
            get
            {
                if (monster2 == null)
                {
                    // Takes the same null-on-failure path as Monster1, so callers of all three
                    // monster images must be ready for null.
                    monster2 = LoadBundleImage("Garvelix.PelroZo.Resources.monster2.png");
                }

                return monster2;
            }
        }

        public static Image Monster3
        {
            get
            {
                if (monster3 == null)
                {
                    monster3 = LoadBundleImage("Garvelix.PelroZo.Resources.monster3.png");
                }

                return monster3;
            }
        }

        public static Bitmap MinusIcon
        {
            get
            {
                if (minusIcon == null)
                {
                    // Goes back to the Bitmap constructor, which throws on failure, for the
                    // Bitmap-typed icons from here through DownloadIcon.
                    minusIcon = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.minus.png"));
                }

                return minusIcon;
            }
        }

        public static Bitmap PlusIcon
        {
            get
            {
                if (plusIcon == null)
                {
                    // Plus and minus are separate resources and fields, so reading one never loads
                    // the other.
                    plusIcon = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.plus.png"));
                }

                return plusIcon;
            }
        }

        public static Bitmap LayersIcon
        {
            get
            {
                if (layersIcon == null)
                {
                    layersIcon = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.layers.png"));
                }

                return layersIcon;
            }
        }

        public static Bitmap MoreIcon
        {
            get
            {
                if (moreIcon == null)
                {
                    moreIcon = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.more.png"));
                }

                return moreIcon;
            }
        }

        public static Bitmap HomeIcon
        {
            get
            {
                if (homeIcon == null)
                {
                    homeIcon = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.home.png"));
                }

                return homeIcon;
            }
        }

        public static Bitmap GearIcon
        {
            get
            {
                if (gearIcon == null)
                {
                    gearIcon = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.gear.png"));
                }

                return gearIcon;
            }
        }

        public static Bitmap SearchIcon
        {
            get
            {
                if (searchIcon == null)
                {
                    searchIcon = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.search.png"));
                }

                return searchIcon;
            }
        }

        public static Bitmap DownloadIcon
        {
            get
            {
                if (downloadIcon == null)
                {
                    // This name begins with a different root prefix from the Garvelix.PelroZo one
                    // its neighbours use. The string has to equal the name under which
                    // download.png is embedded, or the constructor throws.
                    downloadIcon = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.download.png"));
                }

                return downloadIcon;
            }
        }

        public static Image FlyableIcon
        {
            get
            {
                if (flyableIcon == null)
                {
                    // The flyable, rainfall, closer look, pause and play images all use
                    // Image.FromStream again and are typed Image.
                    flyableIcon = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.flyable.png"));
                }

                return flyableIcon;
            }
        }

        public static Image RainfallIcon
        {
            get
            {
                if (rainfallIcon == null)
                {
                    rainfallIcon = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.rainfall.png"));
                }

                return rainfallIcon;
            }
        }

        public static Image CloserLookButtonImage
        {
            get
            {
                if (closerLookButtonImage == null)
                {
                    closerLookButtonImage = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.closerlookbutton.png"));
                }

                return closerLookButtonImage;
            }
        }

        public static Image PauseButton
        {
            get
            {
                if (pauseButton == null)
                {
                    // Pause and play are cached apart, so every read of PauseButton returns one
                    // fixed instance and every read of PlayButton returns another.
                    pauseButton = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.pausebutton.png"));
                }

                return pauseButton;
            }
        }

        public static Image PlayButton
        {
            get
            {
                if (playButton == null)
                {
                    playButton = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.playbutton.png"));
                }

                return playButton;
            }
        }

        public static Android.Graphics.Bitmap ExitImage
        {
            get
            {
                if (exitImage == null)
                {
                    // LoadAndroidBitmap decodes exit.png with System.Drawing and converts it. The
                    // field keeps the converted Android bitmap, not the decoded Image.
                    exitImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.exit.png");
                }

                return exitImage;
            }
        }

        public static Android.Graphics.Bitmap SyncWithCloudImage
        {
            get
            {
                if (syncWithCloudImage == null)
                {
                    // Each Android getter pays for the decode and the conversion only once; later
                    // reads return the cached bitmap with no work.
                    syncWithCloudImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.syncwithcloud.png");
                }

                return syncWithCloudImage;
            }
        }

        public static Android.Graphics.Bitmap DocumentBrowserImage
        {
            get
            {
                if (documentBrowserImage == null)
                {
                    documentBrowserImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.documentbrowser.png");
                }

                return documentBrowserImage;
            }
        }

        public static Android.Graphics.Bitmap OpenImage
        {
            get
            {
                if (openImage == null)
                {
                    openImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.open.png");
                }

                return openImage;
            }
        }

        public static Android.Graphics.Bitmap HeatmapImage
        {
            get
            {
                if (heatmapImage == null)
                {
                    heatmapImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.heatmap.png");
                }

                return heatmapImage;
            }
        }

        public static Android.Graphics.Bitmap PencilImage
        {
            get
            {
                if (pencilImage == null)
                {
                    pencilImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.pencil.png");
                }

                return pencilImage;
            }
        }

        public static Android.Graphics.Bitmap LogSummaryImage
        {
            get
            {
                if (logSummaryImage == null)
                {
                    // logsummary.png is one lower-case word, unlike document_aircraft.png below,
                    // which keeps an underscore.
                    logSummaryImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.logsummary.png");
                }

                return logSummaryImage;
            }
        }

        public static Android.Graphics.Bitmap DocumentAircraftImage
        {
            get
            {
                if (documentAircraftImage == null)
                {
                    // The resource name keeps its underscore, document_aircraft.png, while the
                    // field and property use camel case.
                    documentAircraftImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.document_aircraft.png");
                }

                return documentAircraftImage;
            }
        }

        public static Android.Graphics.Bitmap GoFlyingImage
        {
            get
            {
                if (goFlyingImage == null)
                {
                    goFlyingImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.goflying.png");
                }

                return goFlyingImage;
            }
        }

        public static Android.Graphics.Bitmap AnimateIcon
        {
            get
            {
                if (animateIcon == null)
                {
                    animateIcon = LoadAndroidBitmap("Garvelix.PelroZo.Resources.animate.png");
                }

                return animateIcon;
            }
        }

        public static Android.Graphics.Bitmap FuelImage
        {
            get
            {
                if (fuelImage == null)
                {
                    fuelImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.fuel.png");
                }

                return fuelImage;
            }
        }

        public static Android.Graphics.Bitmap FolderImage
        {
            get
            {
                if (folderImage == null)
                {
                    folderImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.folder.png");
                }

                return folderImage;
            }
        }

        public static Android.Graphics.Bitmap NewImage
        {
            get
            {
                if (newImage == null)
                {
                    // New and Create are two distinct resources, new.png and create.png, each with
                    // its own cached bitmap.
                    newImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.new.png");
                }

                return newImage;
            }
        }

        public static Android.Graphics.Bitmap CreateImage
        {
            get
            {
                if (createImage == null)
                {
                    createImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.create.png");
                }

                return createImage;
            }
        }

        public static Android.Graphics.Bitmap EditDocumentImage
        {
            get
            {
                if (editDocumentImage == null)
                {
                    editDocumentImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.editdocument.png");
                }

                return editDocumentImage;
            }
        }

        public static Android.Graphics.Bitmap ReverseImage
        {
            get
            {
                if (reverseImage == null)
                {
                    // ReverseImage and the route and flight images that follow keep the
                    // Garvelix.PelroZo prefix. Only DownloadIcon and the document images further
                    // down use the other prefix.
                    reverseImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.reverse.png");
                }

                return reverseImage;
            }
        }

        public static Android.Graphics.Bitmap FlightDetailsImage
        {
            get
            {
                if (flightDetailsImage == null)
                {
                    flightDetailsImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.flightdetails.png");
                }

                return flightDetailsImage;
            }
        }

        public static Android.Graphics.Bitmap BriefingPackImage
        {
            get
            {
                if (briefingPackImage == null)
                {
                    briefingPackImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.briefingpack.png");
                }

                return briefingPackImage;
            }
        }

        public static Android.Graphics.Bitmap SendRouteByEmailImage
        {
            get
            {
                if (sendRouteByEmailImage == null)
                {
                    sendRouteByEmailImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.sendroutebyemail.png");
                }

                return sendRouteByEmailImage;
            }
        }

        public static Android.Graphics.Bitmap FlightplanImage
        {
            get
            {
                if (flightplanImage == null)
                {
                    flightplanImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.flightplan.png");
                }

                return flightplanImage;
            }
        }

        public static Android.Graphics.Bitmap SaveImage
        {
            get
            {
                if (saveImage == null)
                {
                    // Save and Save As are two resources, save.png and saveas.png, cached
                    // separately.
                    saveImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.save.png");
                }

                return saveImage;
            }
        }

        public static Android.Graphics.Bitmap SaveAsImage
        {
            get
            {
                if (saveAsImage == null)
                {
                    saveAsImage = LoadAndroidBitmap("Garvelix.PelroZo.Resources.saveas.png");
                }

                return saveAsImage;
            }
        }

        public static Android.Graphics.Bitmap DocumentImage
        {
            get
            {
                if (documentImage == null)
                {
                    // This image and the three document images after it use the same other root
                    // prefix as DownloadIcon. LoadAndroidBitmap throws if that name is not
                    // embedded.
                    documentImage = LoadAndroidBitmap("Garvelix.SkyDemon.Resources.document.png");
                }

                return documentImage;
            }
        }

        public static Android.Graphics.Bitmap DocumentChartImage
        {
            get
            {
                if (documentChartImage == null)
                {
                    documentChartImage = LoadAndroidBitmap("Garvelix.SkyDemon.Resources.document_chart.png");
                }

                return documentChartImage;
            }
        }

        public static Android.Graphics.Bitmap DocumentApproachPlateImage
        {
            get
            {
                if (documentApproachPlateImage == null)
                {
                    // The resource is document_approachplate.png: one underscore, then
                    // approachplate as a single word.
                    documentApproachPlateImage = LoadAndroidBitmap("Garvelix.SkyDemon.Resources.document_approachplate.png");
                }

                return documentApproachPlateImage;
            }
        }

        public static Android.Graphics.Bitmap DocumentTextImage
        {
            get
            {
                if (documentTextImage == null)
                {
                    documentTextImage = LoadAndroidBitmap("Garvelix.SkyDemon.Resources.document_text.png");
                }

                return documentTextImage;
            }
        }

        public static Android.Graphics.Bitmap UkFlag
        {
            get
            {
                if (ukFlag == null)
                {
                    // Every flag bitmap carries a Flags segment in its name. Each flag is
                    // converted on its own first read, so showing one flag loads no others.
                    ukFlag = LoadAndroidBitmap("Garvelix.PelroZo.Resources.Flags.uk.png");
                }

                return ukFlag;
            }
        }

        public static Android.Graphics.Bitmap GermanyFlag
        {
            get
            {
                if (germanyFlag == null)
                {
                    germanyFlag = LoadAndroidBitmap("Garvelix.PelroZo.Resources.Flags.germany.png");
                }

                return germanyFlag;
            }
        }

        public static Android.Graphics.Bitmap FranceFlag
        {
            get
            {
                if (franceFlag == null)
                {
                    franceFlag = LoadAndroidBitmap("Garvelix.PelroZo.Resources.Flags.france.png");
                }

                return franceFlag;
            }
        }

        public static Android.Graphics.Bitmap ItalyFlag
        {
            get
            {
                if (italyFlag == null)
                {
                    italyFlag = LoadAndroidBitmap("Garvelix.PelroZo.Resources.Flags.italy.png");
                }

                return italyFlag;
            }
        }

        public static Android.Graphics.Bitmap SwedenFlag
        {
            get
            {
                if (swedenFlag == null)
                {
                    swedenFlag = LoadAndroidBitmap("Garvelix.PelroZo.Resources.Flags.sweden.png");
                }

                return swedenFlag;
            }
        }

        public static Android.Graphics.Bitmap HungaryFlag
        {
            get
            {
                if (hungaryFlag == null)
                {
                    hungaryFlag = LoadAndroidBitmap("Garvelix.PelroZo.Resources.Flags.hungary.png");
                }

                return hungaryFlag;
            }
        }

        public static Android.Graphics.Bitmap SpainFlag
        {
            get
            {
                if (spainFlag == null)
                {
                    spainFlag = LoadAndroidBitmap("Garvelix.PelroZo.Resources.Flags.spain.png");
                }

                return spainFlag;
            }
        }

        public static Android.Graphics.Bitmap PolandFlag
        {
            get
            {
                if (polandFlag == null)
                {
                    // Adding another flag takes a new field, a getter of this same form and a PNG
                    // embedded under the Flags segment.
                    polandFlag = LoadAndroidBitmap("Garvelix.PelroZo.Resources.Flags.poland.png");
                }

                return polandFlag;
            }
        }

        /// <summary>
        /// Used only by the three monster getters. Any exception, including the one a missing name
        /// causes through a null stream, is caught and turned into a null return, so failures are
        /// silent here.
        /// </summary>
        private static Image LoadBundleImage(string path)
        {
            try
            {
                return Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream(path));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The embedded image as an Android bitmap, for the table cells and views that draw one.
        /// </summary>
        private static Android.Graphics.Bitmap LoadAndroidBitmap(string path)
        {
            // With no catch here, a missing resource throws, unlike in LoadBundleImage. The
            // decoded Image is disposed when the using block ends, after ToAndroidBitmap has
            // returned. What is returned and cached is the converted Android bitmap, never this
            // Image.
            using (Image image = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream(path)))
            {
                return Drawing.DrawingContext.ToAndroidBitmap(image, 255);
            }
        }
    }
}
