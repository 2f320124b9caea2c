using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PeldeVia;

namespace TweetUtility
{
    /// <summary>
    /// APIのXMLからItemを作る
    /// </summary>
    public static class StatusItem
    {
        /// <summary>
        /// Makes one item of the given user element, or of each of its user children, filling the
        /// members named by their StatusName attributes; a field that is missing or does not
        /// convert keeps its default.
        /// </summary>
        public static List<TweetUserDetailItem> ParseUserItem(XElement xml)
        {
            var properties = typeof(TweetUserDetailItem).GetProperties()
                .Select(p => new { Property = p, Attribute = p.GetCustomAttributes(typeof(StatusNameAttribute), true).FirstOrDefault() as StatusNameAttribute })
                .Where(p => p.Attribute != null)
                .ToList();

            var list = new List<TweetUserDetailItem>();
            foreach (var user in xml.Name == "user" ? new[] { xml } : xml.Elements("user"))
            {
                var item = new TweetUserDetailItem();
                foreach (var p in properties)
                {
                    var element = user.Element(p.Attribute.Name);
                    if (element == null)
                    {
                        continue;
                    }
                    try
                    {
                        p.Property.SetValue(item, Convert.ChangeType(element.Value, p.Property.PropertyType), null);
                    }
                    catch (Exception)
                    {
                    }
                }
                list.Add(item);
            }
            return list;
        }
    }
}
