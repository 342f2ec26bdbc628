/*
 * Tests of the podcatcher's list and directory notices, each run against a throwaway folder. The
 * constructor points XDG_CONFIG_HOME into that folder so PodcastFilePath resolves there, and
 * Dispose removes it. The list tests write or omit the XML file and check both the returned
 * AddResult and the file afterwards. The directory test stands a loopback socket in as the web
 * proxy and records the request lines it receives.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using Xunit;

namespace PodcastSearch.Tests {
    public class PodcatcherTests : IDisposable {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random folder.
        /// </summary>
        private readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public PodcatcherTests() {
            // The podcatcher's list lies under the user's application data, which is XDG_CONFIG_HOME here.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Folder, "config")).FullName);
            // Fails early if the list path is not inside the throwaway folder, before any test
            // could write outside it.
            Assert.StartsWith(Folder, Podcatcher.PodcastFilePath());
        }

        public void Dispose() {
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void AddFeedToPodcastsAddsANewFeedOnce() {
            string PodcastFile = Podcatcher.PodcastFilePath();
            // The list must already exist with a root element; the test below shows that without
            // it nothing is added.
            File.WriteAllText(PodcastFile, "<podcasts><podcast><name>Old</name><url>http://old.example/feed</url><subscribed>true</subscribed></podcast></podcasts>");

            Assert.Equal(AddResult.AddedOK, Podcatcher.AddFeedToPodcasts("New", "http://new.example/feed"));
            var Podcasts = new XmlDocument();
            Podcasts.Load(PodcastFile);
            XmlNodeList Entries = Podcasts.DocumentElement.SelectNodes("podcast");
            Assert.Equal(2, Entries.Count);
            Assert.Equal("Old", Entries[0]["name"].InnerText);
            Assert.Equal("New", Entries[1]["name"].InnerText);
            Assert.Equal("http://new.example/feed", Entries[1]["url"].InnerText);
            // A new entry is appended after existing ones and starts unsubscribed.
            Assert.Equal("false", Entries[1]["subscribed"].InnerText);

            string Saved = File.ReadAllText(PodcastFile);
            // The duplicate check goes by url: a different name with the same url still reports
            // AlreadyPresent and leaves the file byte for byte unchanged.
            Assert.Equal(AddResult.AlreadyPresent, Podcatcher.AddFeedToPodcasts("New again", "http://new.example/feed"));
            Assert.Equal(Saved, File.ReadAllText(PodcastFile));
        }

        [Fact]
        public void AddFeedToPodcastsWithNoListSaysSomethingWentWrong() {
            Assert.Equal(AddResult.SomethingWentWrong, Podcatcher.AddFeedToPodcasts("New", "http://new.example/feed"));
            Assert.False(File.Exists(Podcatcher.PodcastFilePath()));
        }

        [Fact]
        public async Task UpdateDirectoryTellsTheDirectoryOfEachFeed() {
            var Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            // Port 0 takes a free port, and routing every WebRequest through it makes this
            // listener receive the notices.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)Listener.LocalEndpoint).Port);
            Task<string[]> RequestLines = Task.Run(() => {
                using (TcpClient Client = Listener.AcceptTcpClient()) {
                    NetworkStream Stream = Client.GetStream();
                    // A missing request then ends in an IOException after 10 seconds instead of
                    // hanging.
                    Stream.ReadTimeout = 10000;
                    var Reader = new StreamReader(Stream);
                    var Lines = new string[2];
                    for (int i = 0; i < 2; i++) {
                        Lines[i] = Reader.ReadLine();
                        while (Reader.ReadLine() != "") { }
                        // Content-Length matches the two-byte body, so the client knows where the
                        // reply ends and can reuse the connection.
                        byte[] Reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\n\r\nOK");
                        Stream.Write(Reply, 0, Reply.Length);
                    }
                    return Lines;
                }
            });

            Podcatcher.UpdateDirectory("http://feeds.example/show?id=1&format=rss", "Tom & Jerry");
            // The first notice must give its connection back: the second can only go out on it.
            Listener.Stop();
            Podcatcher.UpdateDirectory("http://feeds.example/other", "Other");

            string[] Lines = await RequestLines;
            // Requests sent to a proxy carry the absolute URL, so the second token of the request
            // line is the whole address.
            var Asked = new Uri(Lines[0].Split(' ')[1]);
            Assert.Equal("http://data.podcastdirectory.example/newPodcast.php", Asked.GetLeftPart(UriPartial.Path));
            var Query = HttpUtility.ParseQueryString(Asked.Query);
            // The ampersands in the title and url only come back whole if the client escaped them.
            Assert.Equal("Tom & Jerry", Query["title"]);
            Assert.Equal("http://feeds.example/show?id=1&format=rss", Query["url"]);
            Assert.Equal("en", Query["language"]);
            Assert.Equal("Other", HttpUtility.ParseQueryString(new Uri(Lines[1].Split(' ')[1]).Query)["title"]);
        }
    }
}
