/*
 * Runs a paged podcast search in a WPF window. The typed query goes to the Bing web search on a
 * BackgroundWorker, and each result URL is downloaded and kept only if its text mentions an
 * enclosure. The static Query and Items fields carry the query into the worker and the kept
 * results back to the completion handler, while App.StartResultsAt holds the paging offset between
 * searches. Window_Loaded must wire the worker events before any search starts. A chosen result
 * can be added to the local podcast list through Podcatcher, or the whole list can be exported as
 * OPML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using Microsoft.Win32;

namespace PodcastSearch {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow {
        /// <summary>
        /// The worker reads the query from here, since it runs off the UI thread and cannot read
        /// the text box directly.
        /// </summary>
        static string Query = "";
        /// <summary>
        /// Replaced with a new list at the start of each DoWork run and read by the completion
        /// handler on the UI thread. A trailing terminator item means more pages may exist.
        /// </summary>
        static List<PodcastItem> Items;

        private readonly BackgroundWorker Worker = new BackgroundWorker();

        public MainWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// Resets paging to the first page. The Get more results path instead advances
        /// App.StartResultsAt by 15 and calls Search directly, so it keeps the offset.
        /// </summary>
        void StartNewSearch() {
            App.StartResultsAt = 0;
            Search();
        }

        /// <summary>
        /// Disables and hides the search controls and shows the progress grid, then starts the
        /// worker; Worker_RunWorkerCompleted restores them. RunWorkerAsync throws
        /// InvalidOperationException if a previous run is still busy.
        /// </summary>
        void Search() {
            lstResults.Items.Clear();
            cmdAdd.IsEnabled = false;
            cmdSearch.IsEnabled = false;
            mnuFileSave.IsEnabled = false;
            txtSearch.IsEnabled = false;
            lblSearchFor.IsEnabled = false;
            Cursor = Cursors.Wait;
            prgSearching.Value = 0;
            lblSearchFor.Visibility = Visibility.Hidden;
            txtSearch.Visibility = Visibility.Hidden;
            cmdSearch.Visibility = Visibility.Hidden;
            lstResults.Visibility = Visibility.Hidden;
            cmdAdd.Visibility = Visibility.Hidden;
            grdProgressDisplay.Visibility = Visibility.Visible;
            prgSearching.Focus();
            // Forces the visibility changes to be laid out before the worker starts.
            UpdateLayout();

            // Captured before RunWorkerAsync so the worker sees the current text.
            Query = txtSearch.Text;
            
            Worker.RunWorkerAsync();
        }

        private void Button_Click(object sender, RoutedEventArgs e){
            StartNewSearch();
        }

        private void mnuFile_Click(object sender, RoutedEventArgs e){
            Close();
        }

        private void cmdAdd_Click(object sender, RoutedEventArgs e){
            Add();
        }
        /// <summary>
        /// Casts the selected entry and asks Podcatcher to record it, then reports each of the
        /// three AddResult outcomes in a message box.
        /// </summary>
        private void Add(){
            PodcastItem SelectedItem = (PodcastItem)lstResults.SelectedItem;
            AddResult result = Podcatcher.AddFeedToPodcasts(SelectedItem.Name, SelectedItem.Url);
            switch (result) {
                case AddResult.AddedOK:
                    MessageBox.Show("Added \"" + SelectedItem.Name + "\" to your podcasts.");
                    break;
                case AddResult.AlreadyPresent:
                    MessageBox.Show("You are already subscribed to this podcast!");
                    break;
                case AddResult.SomethingWentWrong:
                    MessageBox.Show("Something went wrong!");
                    break;
            }
        }
        private void mnuHelpAbout_Click(object sender, RoutedEventArgs e){
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            MessageBox.Show("Podcast Search\t" + version);
        }
        /// <summary>
        /// Enter starts a fresh search from page one; marking it handled stops further processing
        /// of the key.
        /// </summary>
        private void txtSearch_KeyDown(object sender, KeyEventArgs e){
            if (e.Key == Key.Return){
                StartNewSearch();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Wires the worker's events once. WorkerReportsProgress must be true, or ReportProgress in
        /// DoWork throws InvalidOperationException.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            Worker.DoWork += Worker_DoWork;
            Worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            Worker.WorkerReportsProgress = true;
            Worker.ProgressChanged += Worker_ProgressChanged;
            
            txtSearch.Focus();
        }

        /// <summary>
        /// Runs on the UI thread, so it can update the title and the progress bar.
        /// </summary>
        void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Title = "Podcast Search - " + e.ProgressPercentage + "%";
            prgSearching.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends and copies Items into the list. It then shows an
        /// error message if DoWork threw, or a no-results message if nothing was kept; otherwise it
        /// enables Add and Save and selects the first entry. Every path restores the controls that
        /// Search hid.
        /// </summary>
        void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            foreach (PodcastItem item in Items){
                lstResults.Items.Add(item);
            }
            
            Cursor = Cursors.Arrow;
            
            if (e.Error != null){
                MessageBox.Show("Something went wrong!");
            }
            else if (lstResults.Items.Count == 0){
                MessageBox.Show("No results for '" + txtSearch.Text + "'");
            }
            else{
                cmdAdd.IsEnabled = true;
                mnuFileSave.IsEnabled = true;
                lstResults.SelectedIndex = 0;
                lstResults.Focus();
            }
            
            lblSearchFor.IsEnabled = true;
            txtSearch.IsEnabled = true;
            cmdSearch.IsEnabled = true;
            
            Title = "Podcast Search";
            lblSearchFor.Visibility = Visibility.Visible;
            txtSearch.Visibility = Visibility.Visible;
            cmdSearch.Visibility = Visibility.Visible;
            lstResults.Visibility = Visibility.Visible;
            cmdAdd.Visibility = Visibility.Visible;
            grdProgressDisplay.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs on a pool thread. It asks the search service for up to 15 results starting at
        /// App.StartResultsAt, downloads each result's URL and keeps the result only when the text
        /// contains ENCLOSURE in any case. Kept items are also passed to
        /// Podcatcher.UpdateDirectory. Exceptions from the query itself are not caught here and
        /// surface as e.Error in the completion handler.
        /// </summary>
        void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Items = new List<PodcastItem>();
            string serviceRoot = "https://api.datamarket.azure.com/Bing/Search";
            Bing.BingSearchContainer bingContainer = new Bing.BingSearchContainer(new Uri(serviceRoot));
            string accountKey = "YOUR_BING_ACCOUNT_KEY";
            bingContainer.Credentials = new NetworkCredential(accountKey, accountKey);
            // $top caps a page at 15 results and $skip starts at the paging offset, e.g. 30 on the
            // third page.
            var webQuery = bingContainer.Web(Query, null, null, null, null, null, null, "FEED").AddQueryOption("$top", 15).AddQueryOption("$skip", App.StartResultsAt);
            var webResults = webQuery.Execute();

            // Materialising the results gives the count needed for the progress percentage.
            List<Bing.WebResult> results = webResults.ToList();
            int i = 0;
            int NumResults = results.Count;
            foreach (Bing.WebResult result in results){
                try{
                    // Progress is reported before the item is fetched, so with 15 results the
                    // fifth (i = 4) reports 100*4/15 = 26. Multiplying first keeps integer
                    // division from truncating every value to 0. With no results the loop never
                    // runs, so there is no division by zero.
                    Worker.ReportProgress(100 * i / NumResults);
                    Debug.Print("Url:" + result.Url);
                    HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(result.Url);
                    Request.Method = "GET";
                    WebResponse Response = Request.GetResponse();
                    Stream ResponseStream = Response.GetResponseStream();
                    StreamReader Reader = new StreamReader(ResponseStream);
                    string Feed = Reader.ReadToEnd();
                    // Any download or read failure below is swallowed, and that result is simply
                    // skipped.
                    if (Feed.ToUpperInvariant().Contains("ENCLOSURE")){
                        var Item = new PodcastItem(result);
                        Podcatcher.UpdateDirectory(Item.Url, Item.Name);
                        Items.Add(Item);
                    }
                }
                catch{
                    //do nothing
                }
                // Incremented outside the try so progress still advances when a result fails.
                i++;
            }
            // A full page of 15 raw results, counted before filtering, suggests more exist. A
            // terminator is appended, and it displays as Get more results.
            if (NumResults == 15) Items.Add(new PodcastItem(null));
        }

        /// <summary>
        /// Enter on the terminator advances the offset by 15 and calls Search, which keeps that
        /// offset; Enter on any other entry adds it.
        /// </summary>
        private void lstResults_KeyDown(object sender, KeyEventArgs e){
            if (e.Key == Key.Return){
                PodcastItem SelectedItem = (PodcastItem)lstResults.SelectedItem;
                if (SelectedItem.Name == PodcastItem.TERMINATOR){
                    App.StartResultsAt += 15;
                    Search();
                }
                else{
                    Add();
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds an OPML 1.0 document whose head title is the search text. Its body gets one
        /// outline per list entry, carrying type link, the item's name and URL, and subscribed
        /// False. The terminator entry is written too, with name terminator and an empty URL.
        /// ShowDialog returns a nullable bool whose Value is true only when the user confirmed a
        /// file name.
        /// </summary>
        private void mnuFileSave_Click(object sender, RoutedEventArgs e){
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = "opml";
            saveFileDialog.Filter = "OPML|*.opml";
            if (saveFileDialog.ShowDialog(this).Value){
                var SearchResults = new XmlDocument();
                SearchResults.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><opml version=\"1.0\"><head><title /></head><body /></opml>");
                SearchResults.DocumentElement.SelectSingleNode("head/title").InnerText = txtSearch.Text;
                foreach (var item in lstResults.Items){

                    PodcastItem Item = (PodcastItem)item;

                    XmlElement Element = SearchResults.CreateElement("outline");
                    Element.Attributes.Append(SearchResults.CreateAttribute("type"));
                    Element.Attributes["type"].InnerText = "link";

                    Element.Attributes.Append(SearchResults.CreateAttribute("text"));
                    Element.Attributes["text"].InnerText = Item.Name;

                    Element.Attributes.Append(SearchResults.CreateAttribute("url"));
                    Element.Attributes["url"].InnerText = Item.Url;

                    Element.Attributes.Append(SearchResults.CreateAttribute("subscribed"));
                    Element.Attributes["subscribed"].InnerText = "False";

                    SearchResults.DocumentElement.SelectNodes("body")[0].AppendChild(Element);

                }

                
                SearchResults.Save(saveFileDialog.FileName);
            }
        }

        private void mnuFileExit_Click_1(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Add stays disabled with no selection or on the terminator, since that entry is not a
        /// podcast.
        /// </summary>
        private void lstResults_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (lstResults.SelectedIndex < 0) {
                cmdAdd.IsEnabled = false;
            }
            else{
                PodcastItem SelectedItem = (PodcastItem)lstResults.SelectedItem;
                if (SelectedItem.Name == PodcastItem.TERMINATOR) {
                    cmdAdd.IsEnabled = false;
                }
                else {
                    cmdAdd.IsEnabled = true;
                }
            }
        }

        private void txtSearch_GotFocus(object sender, RoutedEventArgs e) {
            txtSearch.SelectAll();
        }

        /// <summary>
        /// The Search button is enabled only when the text has at least one non-whitespace
        /// character.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e) {
            cmdSearch.IsEnabled = (txtSearch.Text.Trim().Length > 0);
        }
    }
}
