/*
 * Pairs a URL prefix with an AnalyzeModes value and tests URLs against that prefix. It stores
 * itself as a filter element whose type attribute holds the mode name and whose text holds the
 * expression.
 */
using System;
using System.Xml;

namespace WebAnalyzer.UrlInfo
{
    public class UrlFilter
    {
        public AnalyzeModes AnalyzeMode { get; private set; }
        public String Expression { get; private set; }

        public UrlFilter(String Expression, AnalyzeModes AnalyzeMode)
        {
            this.Expression = Expression;
            this.AnalyzeMode = AnalyzeMode;
        }

        public bool IsMatch(String Url)
        {
            // Both sides are lower-cased, so Expression "ABC" matches "abcdef" but not "xabc".
            return Url.ToLower().StartsWith(Expression.ToLower());
        }

        public override bool Equals(object obj)
        {
            // Only an exact UrlFilter type counts as equal, and Expression is compared
            // case-sensitively even though IsMatch ignores case.
            if (obj != null && obj.GetType() == typeof(UrlFilter))
            {
                UrlFilter Filter = (UrlFilter)obj;
                return Filter.AnalyzeMode == AnalyzeMode && Filter.Expression == Expression;
            }
            else
                return false;
        }

        public void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("filter");
            writer.WriteAttributeString("type", AnalyzeMode.ToString());
            writer.WriteValue( Expression);
            writer.WriteEndElement();
        }

        public static UrlFilter ReadXml(XmlElement Element)
        {
            UrlFilter Filter = new UrlFilter(
                Element.InnerText,
                (AnalyzeModes)Enum.Parse(typeof(AnalyzeModes), Element.Attributes["type"].Value)
            );

            return Filter;
        }

    }
}
