/*
 * Holds one news feed link with a title, a URL and relation names, built either from a parsed JSON
 * object or from a title and URL alone.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Evrerel.Service.NewsFeed
{
    public class NewsFeedItemLink
    {
        public NewsFeedItemLink(Dictionary<string, object> json)
        {
            this.Title = json["title"] as string;
            this.Url = json["href"] as string;
            string rel = json["rel"] as string;
            // The rel value is space-separated, so "alternate enclosure" yields two relations. A
            // missing title, href or rel key throws KeyNotFoundException.
            IEnumerable<string> relations = rel.Split(' ');
            this.Relations = relations.ToArray();
        }

        public NewsFeedItemLink(string title, string url)
        {
            this.Title = title;
            this.Url = url;
            this.Relations = new string[] {};
        }

        public string[] Relations { get; private set; }
        public string Title { get; private set; }
        public string Url { get; private set; }

    }
}
