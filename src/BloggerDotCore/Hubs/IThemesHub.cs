/*
 * Declares the theme callbacks: whether a theme was applied or updated, the available templates,
 * and a single template.
 */
using LordetixTechnologies.BloggerDotCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BloggerDotCore.Hubs
{
    public interface IThemesHub
    {
        Task Applied(bool isApplied);

        Task Themes(IEnumerable<Template> templates);

        Task Update(bool isUpdated);

        Task Theme(Template template);
    }
}
