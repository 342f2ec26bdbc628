namespace PodcastSearch {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App {
        /// <summary>
        /// Static, so one value is shared across the whole application.
        /// </summary>
        public static int StartResultsAt { get; set; }
    }
}
