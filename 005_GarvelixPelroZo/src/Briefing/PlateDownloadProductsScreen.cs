/*
 * Shows the plate products that the download manager reports, and opens a bulk download screen for
 * the one tapped. OnAppearing subscribes to PlateProductsArrived, asks for the list and marks the
 * screen busy. When the reply arrives it is stored in result, busy is cleared and the table is
 * rebuilt. PopulateCore turns result into an error text, a no-products text, or one row per
 * product. OnDisappeared drops the subscription.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
    class PlateDownloadProductsScreen : SimpleTableViewController
    {
        private PlateDownloadManager plateDownloadManager;
        private PlateFileManager plateFileManager;
        private ConnectivityQueue connectivityQueue;
        /// <summary>
        /// Null until the first reply arrives, then holds the latest reply, including across later
        /// appearances of the screen.
        /// </summary>
        private PlateProductsEventArgs result;
        private PlateDownloadAllScreen plateDownloadAllScreen;

        /// <summary>
        /// Creates a new PlateDownloadProductsScreen instance.
        /// </summary>
        public PlateDownloadProductsScreen(PlateDownloadManager plateDownloadManager, PlateFileManager plateFileManager, ConnectivityQueue connectivityQueue)
        {
            this.plateDownloadManager = plateDownloadManager;
            this.plateFileManager = plateFileManager;
            this.connectivityQueue = connectivityQueue;
            Title = Properties.LanguageStrings.ButtonDownloadProduct;
        }

        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewCategory> categories = new List<TableViewCategory>();
            List<TableViewItem> items = new List<TableViewItem>();

            // Before any reply, the single category is empty and EmptyText is left unchanged.
            if (result != null) {
                if (result.Exception != null) {
                    // A failed reply shows its exception message, and Products is not read.
                    EmptyText = result.Exception.Message;
                } else if (result.Products.Count == 0) {
                    EmptyText = Properties.LanguageStrings.NoticeNoPlateProducts;
                } else {
                    foreach (PlateProduct product in result.Products) {
                        // For example, a product with PlateCount 42 shows the detail text "42
                        // plates".
                        items.Add(new TableViewDetailItem(product.Name, product.PlateCount + " plates") { Accessory = TableCellAccessory.RightArrow });
                        // The product is stored in Tag so that OnProductItemClicked can read it
                        // back from the sender row.
                        items[items.Count - 1].Tag = product;
                        items[items.Count - 1].Clicked += OnProductItemClicked;
                    }
                }
            }

            categories.Add(new TableViewCategory(null, items));

            return new TableViewItemSource(categories);
        }

        void OnProductItemClicked(object sender, EventArgs e)
        {
            PlateProduct product = (PlateProduct)((TableViewItem)sender).Tag;
            plateDownloadAllScreen = new PlateDownloadAllScreen(plateDownloadManager, plateFileManager, connectivityQueue.Connectivity, product);
            UserInterfaceHelpers.PushOnStack(plateDownloadAllScreen);
        }

        void OnPlateProductsArrived(object sender, PlateProductsEventArgs e)
        {
            result = e;
            Busy = false;
            Populate();
        }

        /// <summary>
        /// Called when this screen is about to be displayed; requests the list of plate products.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            // The handler is attached before the request is sent, so a reply raised during
            // RequestPlateProducts is still received.
            plateDownloadManager.PlateProductsArrived += OnPlateProductsArrived;
            plateDownloadManager.RequestPlateProducts();
            Busy = true;
        }

        /// <summary>
        /// Called after the screen has just been hidden.
        /// </summary>
        public override void OnDisappeared()
        {
            base.OnDisappeared();
            // Detaching here keeps replies that arrive while the screen is hidden from rebuilding
            // it.
            plateDownloadManager.PlateProductsArrived -= OnPlateProductsArrived;
        }
    }
}
