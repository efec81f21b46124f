using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace LordetixTechnologies.Extension
{
    public static class HtmlStringExtension
    {
        /// <summary>
        /// The items joined into one text, such as a list of error messages.
        /// </summary>
        public static string ToString<T>(this IEnumerable<T> items)
        {
            return string.Join(" ", items);
        }

        /// <summary>
        /// The text cut to at most length characters.
        /// </summary>
        public static string StringLength(this string text, int length)
        {
            return text.Length > length ? text.Substring(0, length) : text;
        }
    }

    public static class JsonExtension
    {
        /// <summary>
        /// The plain value of a JSON element: text, number, true or false; null otherwise.
        /// </summary>
        public static object ToValue(this JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.TryGetInt64(out long number) ? number : element.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                default:
                    return null;
            }
        }
    }

    public static class ImageExtension
    {
        public static byte[] GetByteImage(this Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        public static string ConvertToImageBase64(byte[] image)
        {
            return Convert.ToBase64String(image);
        }
    }

    /// <summary>
    /// An HTML fragment that can be cleaned before it is stored.
    /// </summary>
    public class HtmlDocument
    {
        private readonly HtmlAgilityPack.HtmlDocument Document = new HtmlAgilityPack.HtmlDocument();

        public static HtmlDocument CreateFromHtmlContent(string content, bool fixNestedTags = false)
        {
            var htmlDocument = new HtmlDocument();
            htmlDocument.Document.OptionFixNestedTags = fixNestedTags;
            htmlDocument.Document.LoadHtml(content);
            return htmlDocument;
        }

        /// <summary>
        /// Drops every element whose attribute has this value.
        /// </summary>
        public void RemoveByAttribute(string name, string value)
        {
            var nodes = Document.DocumentNode.SelectNodes($"//*[@{name}='{value}']");
            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    node.Remove();
                }
            }
        }

        public string HtmlString => Document.DocumentNode.OuterHtml;
    }
}
