using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.IO;
using System.IO;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// A root screen showing plate products that are purchased, national AIPs that apply to installed charts and files in a directory
    /// on disk.
    /// </summary>
    class PlateIndexScreen : SimpleTableViewController
    {
        private ApplicationEnvironment environment;
        private PlateBrowser parent;
        private TableViewButton backButton, toolsButton;
        private PlateProductScreen plateProductScreen;
        private AipScreen aipScreen;
        private DirectoryScreen directoryScreen;

        /// <summary>
        /// Create a new PlateIndexScreen.
        /// </summary>
        /// <param name="environment">The application environment giving access to plates, licences and data.</param>
        /// <param name="parent">The presenting PlateBrowser.</param>
        public PlateIndexScreen(ApplicationEnvironment environment, PlateBrowser parent)
            : base(environment.Interface)
        {
            this.environment = environment;
            this.parent = parent;
            Title = LanguageStrings.ButtonAllDocuments;
            // Shown only when PopulateCore yields no rows. The user-documents category is always
            // added, so in practice this may not appear.
            EmptyText = "No plates found. Check that you have some charts installed then try again.";

            toolsButton = new TableViewButton(LanguageStrings.ButtonTools, OnToolsButtonClicked);
            RightButton = toolsButton;
        }

        private void OnToolsButtonClicked(object sender, EventArgs e)
        {
            UserInterfaceHelpers.LaunchInPopup(new PlateToolsScreen(environment, true), toolsButton, true);
        }

        private void OnCloseButtonClicked(object sender, EventArgs e)
        {
            UserInterfaceHelpers.CloseModal();
        }

        /// <summary>
        /// Deletes a user added file when the user slides that file.
        /// </summary>
        /// <param name="item">The TableViewItem being deleted.</param>
        protected internal override void OnDeleteClicked(TableViewItem item)
        {
            base.OnDeleteClicked(item);

            // The Tag is set to the file path only on user document rows, the only rows with
            // AllowDelete set.
            string path = (string)item.Tag;

            try
            {
                // On success the list is rebuilt, so the deleted row disappears. On failure the
                // list is left as it was and the exception message is shown.
                FileSystem.DeleteFile(path);
                Populate();
            }
            catch (Exception ex)
            {
                UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
            }
        }

        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewCategory> categories = new List<TableViewCategory>();
            List<TableViewItem> items;

            // Download products section.
            List<Guid> productCodes = environment.Licensing.DeviceLogin == null ? new List<Guid>() : environment.Licensing.DeviceLogin.CurrentPlateProducts.Select(p => p.ProductGuid).ToList();
						
            // A purchased product with no plates gets no row. The heading is added only if at
            // least one product has plates.
            if (productCodes.Count != 0) {
                items = new List<TableViewItem>();

                foreach (Guid code in productCodes) {
                    List<AirfieldPlate> plates = new List<AirfieldPlate>(environment.PlanningServices.PlateDownloadManager.GetPlatesWithProductCode(code));

                    if (plates.Count != 0) {
                        string name = environment.Licensing.DeviceLogin.CurrentPlateProducts.First(p => p.ProductGuid == code).ProductName;
                        items.Add(new SmallTableViewItem(name, plates.Count + " documents") { Accessory = TableCellAccessory.RightArrow });
                        items[items.Count - 1].Tag = code;
                        items[items.Count - 1].Clicked += OnProductItemClicked;
                    }
                }

                if (items.Count != 0) {
                    categories.Add(new TableViewCategory(LanguageStrings.HeadingPurchasedProducts, items));
                }
            }

            // AIP section
            items = new List<TableViewItem>();
            // AIPs are listed only for countries that have aerodromes in the installed data.
            IEnumerable<IcaoCountry> countries = IcaoCountry.GetUsedIcaoCountries(environment.DataManager.WaypointManager.AerodromeManager);

            foreach (Aip aip in GetAipTypes(countries)) {
                items.Add(new SmallTableViewItem(aip.Description) { Accessory = TableCellAccessory.RightArrow });
                items[items.Count - 1].Tag = aip;
                items[items.Count - 1].Clicked += OnAipItemClicked;
            }

            if (items.Count != 0) {
                categories.Add(new TableViewCategory(LanguageStrings.HeadingAIPsForInstalledCharts, items));
            }

            // File system section.
            items = new List<TableViewItem>();

            // Lists only top-level subfolders that directly hold a PDF. PDFs deeper down do not
            // make a folder appear.
            foreach (string directory in Directory.GetDirectories(StorageServices.Instance.DocumentsPath)) {
                if (DirectoryContainsPdfs(directory)) {
                    items.Add(new SmallTableViewItem(Path.GetFileName(directory)) { Accessory = TableCellAccessory.RightArrow });
                    items[items.Count - 1].Tag = directory;
                    items[items.Count - 1].Clicked += OnDirectoryClicked;
                }
            }

            foreach (string path in Directory.GetFiles(StorageServices.Instance.DocumentsPath, "*.pdf")) {
                // the following test checks to see iff the filename doesn't match an AIP. If it does then it's not a user document.
                string filename = Path.GetFileNameWithoutExtension(path);

                // Treats names like "ABCD_x" (four capitals, an underscore, then at least one more
                // character) as AIP files and hides them. Anything else counts as a user document.
                // Length is checked first so that index 4 is safe.
                if ((filename.Length <= 5) || (filename[4] != '_') || (!char.IsUpper(filename, 0)) || (!char.IsUpper(filename, 1)) || (!char.IsUpper(filename, 2)) || (!char.IsUpper(filename, 3))) {
                    items.Add(new SmallTableViewItem(Path.GetFileNameWithoutExtension(path)));
                    items[items.Count - 1].AllowDelete = true;
                    items[items.Count - 1].Tag = path;
                    items[items.Count - 1].Clicked += OnUserDocumentClicked;
                }
            }

            // A placeholder row keeps the user documents heading visible even when nothing is
            // found.
            if (items.Count == 0) {
                items.Add(new TableViewItem(LanguageStrings.DataNone));
            }

            categories.Add(new TableViewCategory(LanguageStrings.HeadingUserDocuments, items));

            return new TableViewItemSource(categories);
        }

#if false // Second copy of Aip (Briefing/Aip.cs), out of the build: the screen uses that one.
        /// <summary>
        /// Value type that is boxed into the row Tag and unboxed in OnAipItemClicked.
        /// </summary>
        private struct Aip
        {
            /// <summary>
            /// Creates a new Aip instance for the given country and publisher.
            /// </summary>
            public Aip(IcaoCountry country, int publisherID)
            {
                Country = country;
                PublisherID = publisherID;
            }

            /// <summary>
            /// Gets a user friendly description of this AIP.
            /// </summary>
            public string Description
            {
                get
                {
                    string description = Country.Name;

                    // Only publishers 12 and 13 get a suffix. Publisher 1 shows just the country
                    // name.
                    switch (PublisherID)
                    {
                        case 12: description += " (Military)"; break;
                        case 13: description += " (VFR)"; break;
                    }

                    return description;
                }
            }

            /// <summary>
            /// Gets the country this AIP instance belongs to.
            /// </summary>
            public IcaoCountry Country;

            /// <summary>
            /// Gets the publisher ID of the category this AIP belongs to.
            /// </summary>
            public int PublisherID;
        }
#endif

        private IEnumerable<Aip> GetAipTypes(IEnumerable<IcaoCountry> countries)
        {
            // For each country, any extra publishers come first, then publisher 1, which every
            // country gets. For example, "EP" gives 12, 13, 1.
            foreach (IcaoCountry country in countries) {

                //Different countries have different AIPs
                switch (country.Code) {
                    case "LK":
                        yield return new Aip(country, 13);
                        break;

                    case "LH":
                        yield return new Aip(country, 12);
                        break;

                    case "EH":
                        yield return new Aip(country, 12);
                        break;

                    case "EP":
                        yield return new Aip(country, 12);
                        yield return new Aip(country, 13);
                        break;

                    case "LY":
                        yield return new Aip(country, 13);
                        break;
                }

                yield return new Aip(country, 1);
            }
        }

        void OnDirectoryClicked(object sender, EventArgs e)
        {
            string directory = (string)((TableViewItem)sender).Tag;
            directoryScreen = new DirectoryScreen(environment, directory);
            PushViewController(directoryScreen);
        }

        /// <summary>
        /// Returns true as soon as the first PDF is found, so the loop never runs past one element.
        /// </summary>
        bool DirectoryContainsPdfs(string directory)
        {
            string[] files = Directory.GetFiles(directory, "*.pdf");

            for (int i = 0; i < files.Length; ++i)
                return true;

            return false;
        }

        void OnUserDocumentClicked(object sender, EventArgs e)
        {
            string file = (string)((TableViewItem)sender).Tag;
            // Opens the single file as a one-element list, with this screen as the source.
            parent.LaunchFile(this, null, new string[] { file }, file);
        }

        void OnAipItemClicked(object sender, EventArgs e)
        {
            Aip aip = (Aip)((TableViewItem)sender).Tag;
            aipScreen = new AipScreen(environment, aip.Country, aip.PublisherID);
            PushViewController(aipScreen);
        }

        void OnProductItemClicked(object sender, EventArgs e)
        {
            Guid code = (Guid)((TableViewItem)sender).Tag;
            plateProductScreen = new PlateProductScreen(environment, code);
            PushViewController(plateProductScreen);
        }
    }
}
