using Garvelix.Aviation;
using Garvelix.Mapping;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Diagnostics;


namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Browses purchased chart products and AIPs in a tree; selecting a node builds a plate
    /// provider whose plates fill the list view, grouped and filtered by the search box.
    /// </summary>
    internal class DocumentBrowser : Form
    {
        private ApplicationEnvironment environment;
        private TreeNode purchasedProductsNode;
        private TreeNode aipsNode;
        private PlateProviderBase selectedPlateProvider;
        private Dictionary<IcaoCountry, DateTime> countriesRefreshed;
        private Dictionary<Guid, DateTime> productsRefreshed;
        private System.ComponentModel.IContainer components;
        private SplitContainer splitContainer1;
        private TreeView treeView;
        private ImageList imageTvw;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private TextBox txtSearch;
        private System.Windows.Forms.Timer timerSearch;
        private ImageList imagesListView;
        private Label lblNoCharts;

        #region Constructors
        public DocumentBrowser(ApplicationEnvironment environment)
        {
            this.environment = environment;
            InitializeComponent();

            // Image indexes 0-9 of the list view line up with the document type byte, so items can
            // use the plate type directly as their ImageIndex.
            for (int i = 0; i < 10; i++)
                imagesListView.Images.Add(PlateGridRow.GetDocumentImage((AirfieldDocumentType)(byte)i));

            this.countriesRefreshed = new Dictionary<IcaoCountry, DateTime>();
            this.productsRefreshed = new Dictionary<Guid, DateTime>();

            BuildTreeView();

            // The search box starts with grey placeholder text; its Tag stays null until the first
            // focus or PopulateSearchBox, and while it is null the text is ignored by the filter.
            this.txtSearch.GotFocus += OnTextSearchGotFocus;

            // Unsubscribed in Dispose; otherwise the download manager would keep this form alive
            // and call into it after it closed.
            environment.PlanningServices.PlateDownloadManager.PlateAvailabilityChanged += OnPlateAvailabilityChanged;
        }

        private void OnTextSearchGotFocus(object sender, EventArgs e)
        {
            // Runs only on the first focus: clears the placeholder, stops the timer its
            // TextChanged just started, and marks the box as holding real input.
            if (this.txtSearch.Tag == null)
            {
                txtSearch.ForeColor = SystemColors.WindowText;
                txtSearch.Text = String.Empty;
                timerSearch.Enabled = false;
                // Any non-null Tag means "user text"; the box itself is used as the marker.
                this.txtSearch.Tag = txtSearch;
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                environment.PlanningServices.PlateDownloadManager.PlateAvailabilityChanged -= OnPlateAvailabilityChanged;

            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Rebuilds the provider for the current tree selection so the list picks up plates that
        /// became available.
        /// </summary>
        private void OnPlateAvailabilityChanged(object sender, EventArgs e)
        {
            CreatePlateProvider();
        }

        public void PopulateSearchBox(string searchText)
        {
            // Set the marker before the text, so the TextChanged refresh treats the text as a real
            // search rather than placeholder.
            this.txtSearch.Tag = this.txtSearch;
            this.txtSearch.Text = searchText;
        }

        /// <summary>
        /// A publisherId of -1 matches any publisher for the country; if several AIPs match, the
        /// last one visited keeps the selection.
        /// </summary>
        public void SelectAipSection(string countryCode, int publisherId, string section)
        {
            // Bail out if there are no purchased docs or AIPs in the treeview
            if (treeView.Nodes.Count == 0)
                return;

            // The treeview contains first the Purchased Products node, and then the AIP node (if there are any of these categories in the treeview)
            // so figure out what the top-level node is
            TreeNode aipRootNode;
            // Top-level nodes are tagged "P" for purchased products and "A" for AIPs; Purchased
            // Products is added first when present.
            if ((string)treeView.Nodes[0].Tag == "A")
                aipRootNode = treeView.Nodes[0];
            else
            {
                // If there was only one node, then it must have been the Purchased Products node, and there are no AIPs to select
                if (treeView.Nodes.Count == 1)
                    return;

                // The AIP node must be the second one in the tree (which is more likely)
                if ((string)treeView.Nodes[1].Tag == "A")
                    aipRootNode = treeView.Nodes[1];
                else
                    throw new InvalidOperationException();
            }

            // Expand the AIP root node
            aipRootNode.Expand();

            foreach (TreeNode node in aipRootNode.Nodes)
            {
                // Every child of the AIP root is tagged with an Aip value, so the cast holds for
                // this tree.
                Aip aip = (Aip)node.Tag;
                if (aip.Country.Code == countryCode)
                {
                    if (publisherId == -1 || aip.PublisherID == publisherId)
                    {
                        // Found the right AIP.  Expand it in case the caller wants to select a section.
                        node.Expand();

                        foreach (TreeNode sectionNode in node.Nodes)
                        {
                            if ((string)sectionNode.Tag == section)
                            {
                                this.treeView.SelectedNode = sectionNode;
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void BuildTreeView()
        {
            // The node fields are reset so CreatePlateProvider never compares against nodes from
            // an earlier build.
            treeView.Nodes.Clear();

            purchasedProductsNode = null;
            aipsNode = null;

            List<TreeNode> childNodes;

            List<PlateProduct> products = new List<PlateProduct>();
            foreach (ProductLicense prodLicense in environment.Licensing.DeviceLogin.CurrentPlateProducts)
                products.Add(new PlateProduct(prodLicense.ProductGuid, prodLicense.ProductName, 0));

            // Update the list of purchased products in the treeview
            if (products.Count != 0)
            {
                childNodes = new List<TreeNode>();
                foreach (PlateProduct product in products)
                {
                    TreeNode node = new TreeNode(product.Name);
                    node.ImageIndex = 1;
                    node.SelectedImageIndex = node.ImageIndex;
                    node.Tag = product;
                    childNodes.Add(node);
                }

                // Always true when reached, since each product adds one node; the root is only
                // created when it has children.
                if (childNodes.Count != 0)
                {
                    purchasedProductsNode = new TreeNode("Purchased Products");
                    purchasedProductsNode.Tag = "P";
                    purchasedProductsNode.Nodes.AddRange(childNodes.ToArray());
                    purchasedProductsNode.Expand();
                    treeView.Nodes.Add(purchasedProductsNode);
                }
            }

            // Build the list of AIPs for the countries for which AIS data is downloaded in the treeview
            childNodes = new List<TreeNode>();
            // Only countries with aerodrome data loaded get AIP entries.
            IEnumerable<IcaoCountry> usedCountries = IcaoCountry.GetUsedIcaoCountries(environment.DataManager.WaypointManager.AerodromeManager);
            foreach (Aip aip in GetAipTypes(usedCountries))
            {
                TreeNode node = new TreeNode(aip.Description);
                node.ImageIndex = 2;
                node.SelectedImageIndex = node.ImageIndex;
                node.Tag = aip;
                childNodes.Add(node);

                // Section nodes are tagged with the raw code, which SelectAipSection and the AIP
                // provider compare against plate categories.
                string[] subSections = new string[] { "GEN", "ENR", "AD", "AIC", "SUP" };
                foreach (string subSection in subSections)
                {
                    TreeNode subNode = new TreeNode(GetFriendlyAipSection(subSection));
                    subNode.Tag = subSection;
                    node.Nodes.Add(subNode);
                }
            }
            if (childNodes.Count != 0)
            {
                aipsNode = new TreeNode("AIPs");
                aipsNode.Tag = "A";
                aipsNode.Nodes.AddRange(childNodes.ToArray());
                aipsNode.Expand();
                treeView.Nodes.Add(aipsNode);
            }

            // The label covers the empty tree when neither category has entries; it is never
            // hidden again here.
            if (treeView.Nodes.Count == 0)
                lblNoCharts.Visible = true;
        }

        /// <summary>
        /// Yields the extra publishers known for some countries and always the publisher 1 AIP
        /// last. For "EP" that gives three entries: 12, 13 and 1.
        /// </summary>
        private IEnumerable<Aip> GetAipTypes(IEnumerable<IcaoCountry> countries)
        {
            foreach (IcaoCountry country in countries)
            {
                switch (country.Code)
                {
                    case "EK":
                        yield return new Aip(country, 13);
                        break;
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
                    case "ED":
                        // For "ED" the publisher 12 entry uses a separate country with code "ET",
                        // so its plates and refresh are keyed by that code.
                        yield return new Aip(new IcaoCountry("Germany", "ET"), 12);
                        break;
                }
                yield return new Aip(country, 1);
            }
        }

        private PlateProviderBase SelectedPlateProvider
        {
            get
            {
                return selectedPlateProvider;
            }
            set
            {
                // Assigning the same provider again does nothing, so the list is not rebuilt.
                if (value != selectedPlateProvider)
                {
                    this.selectedPlateProvider = value;
                    if (selectedPlateProvider != null)
                        selectedPlateProvider.OnAppearing();
                    RefreshListView();
                }
            }
        }

        private void RefreshListView()
        {
            listView1.BeginUpdate();
            listView1.Items.Clear();
            listView1.Groups.Clear();

            if (SelectedPlateProvider != null)
            {
                // Sorting by plate name first keeps items within each group alphabetical.
                List<PlateResult> plateList = SelectedPlateProvider.GetPlates();
                plateList.Sort(delegate(PlateResult s1, PlateResult s2)
                {
                    return s1.Plate.Name.CompareTo(s2.Plate.Name);
                });

                // Create the 'Miscellaneous' group
                ListViewGroup miscGroup = new ListViewGroup("Miscellaneous");
                // Group tags set the order: 0 for Miscellaneous, 0-2 and 9-10 for AIP sections, 5
                // for AIP aerodromes, 99 for unknown sections, so aerodromes fall between AD and
                // AIC.
                miscGroup.Tag = 0;   // Force miscellaneous group to sort before aerodromes

                Dictionary<Aerodrome, ListViewGroup> airfieldGroups = new Dictionary<Aerodrome, ListViewGroup>();
                Dictionary<string, ListViewGroup> aipGroups = new Dictionary<string, ListViewGroup>();
                List<ListViewGroup> groupsToAdd = new List<ListViewGroup>();

                foreach (PlateResult result in plateList)
                {
                    if (PlateMatchesSearchCriteria(result.Airfield, result.Plate) == false)
                        continue;

                    ListViewGroup group = null;

                    // Get the airfield group that this item will be added to (if any).
                    if (result.Plate.ProductCode != Guid.Empty)
                    {
                        // A non-empty ProductCode marks a purchased plate; those aerodrome groups
                        // are tagged with the Aerodrome itself so they sort by name.
                        if (result.Airfield == null)
                            group = miscGroup;
                        else
                            group = GetGroupForAirfield(airfieldGroups, result.Airfield, false);
                    }
                    else if (result.Plate.Category.StartsWith("AIP") && result.Airfield != null)
                    {
                        // This is an airfield-specific AIP
                        group = GetGroupForAirfield(airfieldGroups, result.Airfield, true);
                    }
                    else if (result.Plate.Category.StartsWith("AIP"))
                    {
                        // This is a generic AIP
                        group = miscGroup;

                        // A generic AIP goes to Miscellaneous unless its category holds a section
                        // after the second '|'.
                        string section = GetAipSectionFromPlateCategory(result.Plate.Category);
                        if (section != null)
                            group = GetGroupForAipSection(aipGroups, section);
                    }

                    // If there is a group, add it to the list view.
                    if (group == null)
                        throw new NotSupportedException();

                    // A group is only added if at least one item passed the filter, so empty
                    // groups never show.
                    if (groupsToAdd.Contains(group) == false)
                        groupsToAdd.Add(group);

                    // Size is shown in kilobytes with no decimals, e.g. 153600 bytes shows "150
                    // kb"; the date uses the invariant culture so it reads the same in every
                    // locale.
                    ListViewItem lvi = new ListViewItem(new string[] { result.Plate.Name, ((float)result.Plate.Size / 1024).ToString("n0") + " kb", result.Plate.EffectiveDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) });
                    lvi.ImageIndex = (int)(byte)result.Plate.Type;
                    lvi.Tag = result.Plate;
                    lvi.Group = group;
                    listView1.Items.Add(lvi);
                }


                // Sort the groups
                if (SelectedPlateProvider is PurchasedProductPlateProvider)
                    groupsToAdd.Sort(new Comparison<ListViewGroup>(SortPurchasedProductGroups));
                else
                    groupsToAdd.Sort(delegate(ListViewGroup s1, ListViewGroup s2) { return ((int)s1.Tag).CompareTo((int)s2.Tag); });

                // Add the groups
                foreach (ListViewGroup lvg in groupsToAdd)
                    listView1.Groups.Add(lvg);
            }

            listView1.EndUpdate();
        }

        /// <summary>
        /// Numeric-tagged groups, including Miscellaneous, come before aerodrome groups, which sort
        /// by aerodrome name.
        /// </summary>
        private int SortPurchasedProductGroups(ListViewGroup g1, ListViewGroup g2)
        {
            Aerodrome a1 = g1.Tag as Aerodrome;
            Aerodrome a2 = g2.Tag as Aerodrome;

            if (a1 == null && a2 == null)
                return ((int)g1.Tag).CompareTo((int)g2.Tag);    // This sort-based the 'Miscellaneous' group at the front of the sort

            if (a1 == null)
                return -1;

            if (a2 == null)
                return 1;

            return ((Entity)a1).Name.CompareTo(((Entity)a2).Name);
        }

        /// <summary>
        /// Returns the text after the second '|', or null if there are fewer than two. "AIP|XX|ENR"
        /// gives "ENR" and "AIP|XX" gives null; any later bars stay in the result.
        /// </summary>
        public static string GetAipSectionFromPlateCategory(string category)
        {
            int index = category.IndexOf('|');
            if (index != -1)
            {
                category = category.Substring(index + 1);
                index = category.IndexOf('|');
                if (index != -1)
                {
                    category = category.Substring(index + 1);
                    return category;
                }
            }

            return null;
        }

        private ListViewGroup GetGroupForAipSection(Dictionary<string, ListViewGroup> aipGroups, string section)
        {
            ListViewGroup group;
            if (aipGroups.TryGetValue(section, out group) == false)
            {
                // Figure out where this group will be located
                int tag = 99;
                if (section == "GEN")
                    tag = 0;
                else if (section == "ENR")
                    tag = 1;
                else if (section == "AD")
                    tag = 2;
                else if (section == "AIC")
                    tag = 9;
                else if (section == "SUP")
                    tag = 10;

                group = new ListViewGroup(GetFriendlyAipSection(section));
                group.Tag = tag;
                aipGroups[section] = group;
            }

            return group;
        }

        private ListViewGroup GetGroupForAirfield(Dictionary<Aerodrome, ListViewGroup> airfieldGroups, Aerodrome airfield, bool numericTag)
        {
            ListViewGroup group;
            if (airfieldGroups.TryGetValue(airfield, out group) == false)
            {
                group = new ListViewGroup(airfield.FriendlyNameAndIdentifier);
                // Pass numericTag only for AIP providers, whose group sort casts every tag to int;
                // purchased-product groups keep the Aerodrome for name sorting.
                group.Tag = numericTag ? 5 : airfield;
                airfieldGroups[airfield] = group;
            }

            return group;
        }

        private static string GetFriendlyAipSection(string section)
        {
            switch (section)
            {
                case "GEN":
                    return "General";
                case "ENR":
                    return "Enroute";
                case "AD":
                    return "Aerodrome";
                case "AIC":
                    return "Circulars";
                case "SUP":
                    return "Supplements";
                case "AMDT":
                    return "Amendments";
                default:
                    // Unknown codes are shown as they are.
                    return section;
            }
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The provider has to be replaced first so the refresh below reads the newly selected
            // node's provider.
            CreatePlateProvider();   // Needs to happen BEFORE we refresh...

            if (environment.ConnectivityQueue.Offline == false)
            {
                if (SelectedPlateProvider is AipPlateProvider)
                {
                    AipPlateProvider aip = (AipPlateProvider)(object)SelectedPlateProvider;
                    RefreshCountryIfNecessary(aip.Country);
                }
                else if (SelectedPlateProvider is PurchasedProductPlateProvider)
                {
                    PurchasedProductPlateProvider product = (PurchasedProductPlateProvider)(object)SelectedPlateProvider;
                    RefreshProductIfNecessary(product.ProductCode);
                }
            }
        }

        /// <summary>
        /// async void: the call is not awaited by the caller, and an exception from the search is
        /// not passed back to it.
        /// </summary>
        private async void RefreshCountryIfNecessary(IcaoCountry country)
        {
            if (countriesRefreshed.ContainsKey(country) == false)
            {
                // Recorded before the await so a second selection during the download does not
                // start a second search; a country is searched once for the life of the form, even
                // if that search fails.
                countriesRefreshed[country] = DateTime.UtcNow;
                await environment.PlanningServices.PlateDownloadManager.PerformSearchByCountry(country, true);
            }
        }

        private async void RefreshProductIfNecessary(Guid productCode)
        {
            if (productsRefreshed.ContainsKey(productCode) == false)
            {
                productsRefreshed[productCode] = DateTime.UtcNow;
                await environment.PlanningServices.PlateDownloadManager.PerformSearchByProduct(productCode);
            }
        }

        private void CreatePlateProvider()
        {
            if (treeView.SelectedNode == null)
                this.SelectedPlateProvider = null;
            else if (purchasedProductsNode != null && treeView.SelectedNode.Parent == purchasedProductsNode)
            {
                PlateProduct product = (PlateProduct)treeView.SelectedNode.Tag;
                this.SelectedPlateProvider = new PurchasedProductPlateProvider(environment, product);

                // For some reason, we can't focus the listview while we're still handling the treeview selection event, so we need to do it afterwards
                this.BeginInvoke(new EventHandler(delegate(object sender, EventArgs e) { listView1.Focus(); }));
            }
            else if (aipsNode != null && treeView.SelectedNode.Parent == aipsNode)
            {
                Aip aip = (Aip)treeView.SelectedNode.Tag;
                this.SelectedPlateProvider = new AipPlateProvider(environment, aip.Country, aip.PublisherID, null);

                // For some reason, we can't focus the listview while we're still handling the treeview selection event, so we need to do it afterwards
                this.BeginInvoke(new EventHandler(delegate(object sender, EventArgs e) { listView1.Focus(); }));
            }
            else if (aipsNode != null && treeView.SelectedNode.Parent != null && treeView.SelectedNode.Parent.Parent == aipsNode)
            {
                Aip aip = (Aip)treeView.SelectedNode.Parent.Tag;
                string section = (string)treeView.SelectedNode.Tag;
                this.SelectedPlateProvider = new AipPlateProvider(environment, aip.Country, aip.PublisherID, section);

                // For some reason, we can't focus the listview while we're still handling the treeview selection event, so we need to do it afterwards
                this.BeginInvoke(new EventHandler(delegate(object sender, EventArgs e) { listView1.Focus(); }));
            }
            else
                this.SelectedPlateProvider = null;
        }

        private void listView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // MultiSelect is off, so this ignores double-clicks that leave nothing selected.
            if (listView1.SelectedItems.Count != 1)
                return;

            AirfieldPlate plate = (AirfieldPlate)listView1.SelectedItems[0].Tag;

            CachedPlateFile document;
            environment.PlateFileManager.GetPlateCacheStatus(plate, out document);

            // If we are connected, but don't have the latest version, try to re-download it.
            if (document != null && document.Current == false && !environment.ConnectivityQueue.Offline)
                document = null;

            if (document == null)
            {
                using (PlateDownloadingWindow dlg = new PlateDownloadingWindow(environment.PlateFileManager, environment.ConnectivityQueue, plate))
                {
                    if (dlg.ShowDialog(this) != DialogResult.OK)
                        return;

                    // The dialog returning OK is not enough; the cache must now hold the current
                    // version before anything is opened.
                    if (environment.PlateFileManager.GetPlateCacheStatus(plate, out document) != PlateCacheStatus.CurrentVersionCached)
                        return;
                }
            }

            // Opens the file with the shell's default handler for its type.
            Process.Start(document.Filename);
        }

        private void timerSearch_Tick(object sender, EventArgs e)
        {
            // The timer is one-shot: each tick refreshes once, 500 ms after the last keystroke.
            timerSearch.Enabled = false;
            this.RefreshListView();
        }

        private void txtSearch_TextChanged(object sender, EventArgs e)
        {
            // Restart the timer every time a key is pressed in the textbox...
            timerSearch.Enabled = false;
            timerSearch.Enabled = true;
        }

#if false // Second copy of Aip (Briefing/Aip.cs), out of the build: the browser uses that one.
        /// <summary>
        /// An AIP tree entry: a country plus publisher ID; 12 is labelled Military and 13 VFR.
        /// </summary>
        private struct Aip
        {
            public IcaoCountry Country;
            public int PublisherID;

            public Aip(IcaoCountry country, int publisherID)
            {
                this.Country = country;
                this.PublisherID = publisherID;
            }

            public string Description
            {
                get
                {
                    string desc = Country.Name;
                    if (PublisherID == 12)
                        desc += " (Military)";
                    else if (PublisherID == 13)
                        desc += " (VFR)";
                    return desc;
                }
            }
        }
#endif


        private bool PlateMatchesSearchCriteria(Aerodrome airfield, AirfieldPlate plate)
        {
            // While the box shows its placeholder (Tag null), the filter is empty and every plate
            // matches.
            string searchText = this.txtSearch.Tag == null ? String.Empty : txtSearch.Text.Trim();
            if (searchText.Length == 0)
                return true;

            // Aerodrome name and plate name match on a substring; the ICAO and local identifiers
            // must match exactly, ignoring case.
            if (airfield != null && airfield.Name.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) != -1)
                return true;

            if (airfield != null && airfield.IcaoEntity != null && StringComparer.InvariantCultureIgnoreCase.Compare(airfield.IcaoEntity.Identifier, searchText) == 0)
                return true;

            // An empty local identifier is skipped so a blank value can never count as a match.
            if (airfield != null  && airfield.LocalIdentifier.Length != 0 && StringComparer.InvariantCultureIgnoreCase.Compare(airfield.LocalIdentifier, searchText) == 0)
                return true;

            if (plate != null && plate.Name.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) != -1)
                return true;

            return false;
        }


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentBrowser));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.lblNoCharts = new System.Windows.Forms.Label();
            this.treeView = new System.Windows.Forms.TreeView();
            this.imageTvw = new System.Windows.Forms.ImageList(this.components);
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.imagesListView = new System.Windows.Forms.ImageList(this.components);
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.timerSearch = new System.Windows.Forms.Timer(this.components);
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.lblNoCharts);
            this.splitContainer1.Panel1.Controls.Add(this.treeView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.listView1);
            this.splitContainer1.Panel2.Controls.Add(this.txtSearch);
            this.splitContainer1.Size = new System.Drawing.Size(902, 569);
            this.splitContainer1.SplitterDistance = 233;
            this.splitContainer1.TabIndex = 0;
            // 
            // lblNoCharts
            // 
            this.lblNoCharts.BackColor = System.Drawing.SystemColors.Window;
            this.lblNoCharts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblNoCharts.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblNoCharts.Location = new System.Drawing.Point(0, 0);
            this.lblNoCharts.Name = "lblNoCharts";
            this.lblNoCharts.Size = new System.Drawing.Size(233, 569);
            this.lblNoCharts.TabIndex = 1;
            this.lblNoCharts.Text = "No purchased products or charts were found.";
            this.lblNoCharts.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblNoCharts.Visible = false;
            // 
            // treeView
            // 
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.ImageIndex = 0;
            this.treeView.ImageList = this.imageTvw;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.SelectedImageIndex = 0;
            this.treeView.ShowRootLines = false;
            this.treeView.Size = new System.Drawing.Size(233, 569);
            this.treeView.TabIndex = 0;
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            // 
            // imageTvw
            // 
            this.imageTvw.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageTvw.ImageStream")));
            this.imageTvw.TransparentColor = System.Drawing.Color.Transparent;
            this.imageTvw.Images.SetKeyName(0, "FolderOpen_24x24_72.png");
            this.imageTvw.Images.SetKeyName(1, "purchasedproduct.png");
            this.imageTvw.Images.SetKeyName(2, "aip.png");
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader3,
            this.columnHeader4});
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.HideSelection = false;
            this.listView1.LargeImageList = this.imagesListView;
            this.listView1.Location = new System.Drawing.Point(0, 24);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(665, 545);
            this.listView1.SmallImageList = this.imagesListView;
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseDoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 380;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Size";
            this.columnHeader3.Width = 80;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Effective";
            this.columnHeader4.Width = 100;
            // 
            // imagesListView
            // 
            this.imagesListView.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imagesListView.ImageSize = new System.Drawing.Size(32, 32);
            this.imagesListView.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // txtSearch
            // 
            this.txtSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.txtSearch.ForeColor = System.Drawing.SystemColors.GrayText;
            this.txtSearch.Location = new System.Drawing.Point(0, 0);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(665, 24);
            this.txtSearch.TabIndex = 1;
            this.txtSearch.Text = "Type here to search";
            this.txtSearch.TextChanged += new System.EventHandler(this.txtSearch_TextChanged);
            // 
            // timerSearch
            // 
            this.timerSearch.Interval = 500;
            this.timerSearch.Tick += new System.EventHandler(this.timerSearch_Tick);
            // 
            // DocumentBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(902, 569);
            this.Controls.Add(this.splitContainer1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DocumentBrowser";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Document Browser";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }


    /// <summary>
    /// A plate together with its aerodrome; Airfield is null for plates not tied to one.
    /// </summary>
    internal class PlateResult
    {
        public AirfieldPlate Plate;
        public Aerodrome Airfield;

        public PlateResult(AirfieldPlate plate)
        {
            this.Plate = plate;
        }

        public PlateResult(AirfieldPlate plate, Aerodrome airfield)
        {
            this.Plate = plate;
            this.Airfield = airfield;
        }
    }
}
