using System;
using System.IO;
using System.Net;
using System.Web;
using System.Xml;

namespace PodcastSearch {
    class Podcatcher {
        public static AddResult AddFeedToPodcasts(string name, string URL) {
            try{
                XmlDocument SearchResults = new XmlDocument();
                SearchResults.XmlResolver = null;
                SearchResults.Load(PodcastFilePath());
                int Matches = 0;
                foreach (XmlNode UrlNode in SearchResults.DocumentElement.SelectNodes("podcast/url")) {
                    if (UrlNode.InnerText == URL) Matches++;
                }
                if (Matches == 0) {

                    XmlNode Podcast = SearchResults.CreateNode(XmlNodeType.Element, "podcast", "");
                    XmlNode Name = SearchResults.CreateNode(XmlNodeType.Element, "name", "");
                    Name.InnerText = name;
                    Podcast.AppendChild(Name);
                    Name = SearchResults.CreateNode(XmlNodeType.Element, "url", "");
                    Name.InnerText = URL;
                    Podcast.AppendChild(Name);
                    Name = SearchResults.CreateNode(XmlNodeType.Element, "subscribed", "");
                    Name.InnerText = "false";
                    Podcast.AppendChild(Name);

                    SearchResults.DocumentElement.AppendChild(Podcast);
                    SearchResults.Save(PodcastFilePath());
                    return AddResult.AddedOK;
                }
                return AddResult.AlreadyPresent;
                }
            catch{
                return AddResult.SomethingWentWrong;
                }
            
        }

        public static void UpdateDirectory(string URL, string title){
            try{
                HttpWebRequest Request = (HttpWebRequest)WebRequest.Create("http://data.podcastdirectory.example/newPodcast.php?title=" + HttpUtility.UrlEncode(title) + "&url=" + HttpUtility.UrlEncode(URL) + "&language=en");
                WebResponse Response = Request.GetResponse();
                Response.Close();
                }
            catch{
                //do nothing
                }
            }

        public static string PodcastFilePath(){
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\DaltaZo\\Accessible Podcatcher\\1\\podcasts.xml";
        }
    }
}
