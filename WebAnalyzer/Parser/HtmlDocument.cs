/*
 * Parses an HTML string with HtmlAgilityPack and offers a search for elements by tag name over the
 * parsed tree.
 */
using System;
using System.Collections.Generic;

using HtmlAgilityPack;

namespace WebAnalyzer.Parser
{
    public class HtmlDocument
    {
        public HtmlAgilityPack.HtmlDocument Document { get; private set; }

        public HtmlDocument(string Html)
        {
            Document = new HtmlAgilityPack.HtmlDocument();
            Document.LoadHtml(Html);
        }

        public IEnumerable<HtmlNode> GetElementByTag(string TagName)
        {
            return GetElementByTag(TagName, Document.DocumentNode);
        }

        /// <summary>
        /// Walks depth-first from Node, including Node itself, and collects every node whose name
        /// equals TagName ignoring case, so results are in document order with each parent before
        /// its descendants.
        /// </summary>
        private List<HtmlNode> GetElementByTag(string TagName, HtmlNode Node)
        {
            TagName = TagName.ToLower();
            List<HtmlNode> list = new List<HtmlNode>();

            if (Node.Name.ToLower() == TagName)
                list.Add(Node);

            foreach (HtmlNode childNode in Node.ChildNodes)
            {
                list.AddRange(GetElementByTag(TagName, childNode));
            }

            return list;
        }


    }
}
