/*
 * Razor tag helper that fills each TageMe element with a fixed list of names, one paragraph each,
 * and sets no element name on the output.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;

namespace BloggerDotCore.Models
{
    [HtmlTargetElement("TageMe", TagStructure = TagStructure.NormalOrSelfClosing)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class TagMe : TagHelper
    {
        IList<string> values = new List<string>
        {
            "Alex",
            "Sam",
            "Robin",
            "Jamie",
            "Taylor",
            "Morgan",
            "Casey",
            "Jordan",
            "Riley"
        };
        [HtmlAttributeName("order")]
        public int order { get; set; }
        /// <summary>
        /// The order attribute sets where this helper runs among helpers on the same element, lower
        /// first; it defaults to 0.
        /// </summary>
        public override int Order => order;
        public override Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            output.TagName = "";
            StringBuilder builder = new StringBuilder();
            foreach (var item in values)
            {
                builder.AppendLine("<p>" + item + "</p>");
            }
            // Replaces any child content, without HTML encoding.
            output.Content.SetHtmlContent(builder.ToString());
            // Lets self-closing usage still render the content.
            output.TagMode = TagMode.StartTagAndEndTag;
            
            return base.ProcessAsync(context, output);

        }
    }
}
