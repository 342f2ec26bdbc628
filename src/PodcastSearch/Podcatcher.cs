/*
 * Keeps the user's podcast list in a podcasts.xml file under the roaming application data folder
 * and reports new feeds to an external directory over HTTP. AddFeedToPodcasts loads that file,
 * checks for the URL and appends a podcast entry. UpdateDirectory sends a GET whose response and
 * errors are ignored. PodcastFilePath supplies the location used by both the load and the save.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Xml;

namespace PodcastSearch {
    class Podcatcher {
        /// <summary>
        /// URLs are compared by exact text, so one differing only in case or a trailing slash
        /// counts as new. Returns AddedOK after saving a podcast element with name, url and
        /// subscribed false children, and AlreadyPresent if any podcast/url already matches. Any
        /// exception, including a missing or malformed file, gives SomethingWentWrong, since
        /// nothing here creates the file.
        /// </summary>
        public static AddResult AddFeedToPodcasts(string name, string URL) {
            try{
                XmlDocument Podcasts = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities.
                Podcasts.XmlResolver = null;
                Podcasts.Load(PodcastFilePath());
                int Matches = 0;
                foreach (XmlNode UrlNode in Podcasts.DocumentElement.SelectNodes("podcast/url")) {
                    if (UrlNode.InnerText == URL) Matches++;
                }
                if (Matches == 0) {

                    XmlNode Podcast = Podcasts.CreateNode(XmlNodeType.Element, "podcast", "");
                    XmlNode Field = Podcasts.CreateNode(XmlNodeType.Element, "name", "");
                    Field.InnerText = name;
                    Podcast.AppendChild(Field);
                    Field = Podcasts.CreateNode(XmlNodeType.Element, "url", "");
                    Field.InnerText = URL;
                    Podcast.AppendChild(Field);
                    Field = Podcasts.CreateNode(XmlNodeType.Element, "subscribed", "");
                    Field.InnerText = "false";
                    Podcast.AppendChild(Field);

                    Podcasts.DocumentElement.AppendChild(Podcast);
                    Podcasts.Save(PodcastFilePath());
                    return AddResult.AddedOK;
                }
                return AddResult.AlreadyPresent;
                }
            catch{
                return AddResult.SomethingWentWrong;
                }
            
        }

        /// <summary>
        /// Title and URL are URL-encoded into the query string. The response body is never read,
        /// only closed, and every exception is swallowed so a failing request cannot stop the
        /// search loop.
        /// </summary>
        public static void UpdateDirectory(string URL, string title){
            try{
                WebRequest Request = WebRequest.Create("http://data.podcastdirectory.example/newPodcast.php?title=" + HttpUtility.UrlEncode(title) + "&url=" + HttpUtility.UrlEncode(URL) + "&language=en");
                WebResponse Response = Request.GetResponse();
                Response.Close();
                }
            catch{
                //do nothing
                }
            }

        /// <summary>
        /// Joins the roaming application data folder and a fixed relative path with backslashes.
        /// </summary>
        public static string PodcastFilePath(){
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\DaltaZo\\Accessible Podcatcher\\1\\podcasts.xml";
        }
    }
}
