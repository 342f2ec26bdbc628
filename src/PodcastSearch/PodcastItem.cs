/*
 * Wraps one search result as a name and URL for the results list. A null result makes the
 * terminator entry instead, which has an empty URL and displays as Get more results.
 */
using Bing;


namespace PodcastSearch {
    class PodcastItem {
        public const string TERMINATOR = "terminator";

        public PodcastItem(WebResult result){
            if (result == null){
                Name = TERMINATOR;
                Url = "";
            }
            else{
                Name = result.Title;
                Url = result.Url;
            }

        }

        public string Name { get; }
        public string Url { get; }

        public override string ToString(){
            if (Name == TERMINATOR) return "Get more results";
            return Name + " <" + Url + ">";
        }
    }
}
