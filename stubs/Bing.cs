// Stand-in for the client of the retired Bing Search API (Azure Data Market), with only the
// members that Podcast Search calls. It searches a local index instead of the web: set the
// environment variable BING_SEARCH_INDEX to a UTF-8 text file with one web page a line, as
// title<TAB>url. A line matches when every word of the query appears in its title or url,
// ignoring case; results come in the file's order. With no index set there are no results.
// The query options $skip and $top skip that many matching lines and return at most that many;
// the service root, the credentials and the other search options are ignored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Bing {
    public class WebResult {
        public string Title { get; set; }
        public string Url { get; set; }
    }

    public class BingSearchContainer {
        public BingSearchContainer(Uri serviceRoot) {
        }

        public ICredentials Credentials { get; set; }

        public WebQuery Web(string query, string option1, string option2, string option3, string option4, string option5, string option6, string fileType) {
            return new WebQuery(query);
        }
    }

    public class WebQuery {
        private readonly string Query;
        private int Skip;
        private int Top = int.MaxValue;

        public WebQuery(string query) {
            Query = query;
        }

        public WebQuery AddQueryOption(string name, object value) {
            if (name == "$skip") Skip = Convert.ToInt32(value);
            if (name == "$top") Top = Convert.ToInt32(value);
            return this;
        }

        public IEnumerable<WebResult> Execute() {
            var results = new List<WebResult>();
            string index = Environment.GetEnvironmentVariable("BING_SEARCH_INDEX");
            if (string.IsNullOrEmpty(index)) return results;
            string[] words = Query.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in File.ReadAllLines(index, Encoding.UTF8)) {
                string[] fields = line.Split('\t');
                if (fields.Length == 2 && words.All(word => line.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)) {
                    results.Add(new WebResult { Title = fields[0], Url = fields[1] });
                }
            }
            return results.Skip(Skip).Take(Top).ToList();
        }
    }
}
