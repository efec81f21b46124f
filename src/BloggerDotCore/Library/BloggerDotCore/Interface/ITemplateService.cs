using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace LordetixTechnologies.BloggerDotCore.Interface
{
    /// <summary>
    /// Theme files (Themes/{theme} of the content root) and the site's template (Views/Home).
    /// A file is named without its extension, matched case-insensitively.
    /// </summary>
    public interface ITemplateService
    {
        Task AddTemplate(Stream zipStream, string name);
        Task<IEnumerable<Template>> GetThemes();
        Task<Template> GetTheme(string themeName, string fileName);
        Task UpdateTheme(string fileName, string themeName, string content);
        Task ApplyTemplate(string themeName);
        Task<Template> GetTemplate(string fileName);
        Task UpdateTemplate(string fileName, string content);
        Task ApplyView(string fileName, string viewName);
    }
}
