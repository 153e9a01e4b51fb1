using System.Drawing;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Lazily loads and caches images embedded in this assembly. Each property builds its image on
    /// first read and returns the same instance after that, so callers share one object and must
    /// not dispose it. There is no locking, so two threads reading a property for the first time at
    /// once may each build an image and one of them is kept.
    /// </summary>
    internal static class PelroZoGraphicResources
    {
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

        /// <summary>
        /// Called as each activity starts. The images load from this assembly on first use and do
        /// not depend on the activity, so there is nothing to set up for it.
        /// </summary>
        public static void Initialize(Android.Content.Context context)
        {
        }

        /// <summary>
        /// Every resource name below must match the manifest name built from the project's default
        /// namespace and folder path, such as "Resources.BusinessTypes.flyingclub.png". A mismatch
        /// makes GetManifestResourceStream return null, and the Bitmap and Image.FromStream calls
        /// then throw.
        /// </summary>
        public static Image ChecklistImage
        {
            get
            {
                if (checklistImage == null)
                {
                    // The Bitmap constructor reads from the stream, and the stream is never
                    // disposed here, so it stays open for as long as the cached image exists.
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
                    georefButtonImage = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.georefbutton3.png"));
                }

                return georefButtonImage;
            }
        }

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
                    emailIcon = new Bitmap(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.email.png"));
                }

                return emailIcon;
            }
        }

        /// <summary>
        /// Returns the same cached bitmap as EmailIcon, so the two properties always hand out one
        /// shared object.
        /// </summary>
        public static Bitmap CallIcon
        {
            get
            {
                return PelroZoGraphicResources.EmailIcon;
            }
        }

        /// <summary>
        /// The backing field is named logo, but it holds the start button picture.
        /// </summary>
        public static Image StartButtonImage
        {
            get
            {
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
                    // Image.FromStream needs the stream to stay open for the life of the image.
                    // The stream is kept alive here because nothing closes it.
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
                    warningImage = Image.FromStream(typeof(PelroZoGraphicResources).Assembly.GetManifestResourceStream("Garvelix.PelroZo.Resources.Annotations.warning.png"));
                }

                return warningImage;
            }
        }

        /// <summary>
        /// The monster images go through LoadBundleImage. A missing or unreadable resource yields
        /// null instead of an exception, and because null is also the "not loaded yet" marker,
        /// every later read tries the load again.
        /// </summary>
        public static Image Monster1
        {
            get
            {
                if (monster1 == null)
                {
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

        /// <summary>
        /// Returns null on any failure, including a missing resource (a null stream makes
        /// FromStream throw) or bad image data. Callers must check the result for null.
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
    }
}
