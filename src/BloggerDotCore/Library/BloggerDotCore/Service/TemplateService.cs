/*
 * Keeps site themes on disk under the content root. Uploaded zip files become folders under
 * Themes, whose files can be read and edited. Applying a theme copies its .cshtml views into
 * Views/Home, the site's active template. Files are found by name, with or without extension,
 * anywhere below a folder. ApplyView copies one template file to a fixed view name and waits for
 * the content root's change notice so the next render uses the new file.
 */
using LordetixTechnologies.BloggerDotCore.Interface;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace LordetixTechnologies.BloggerDotCore.Service
{
    public class TemplateService : ITemplateService
    {
        private readonly string ThemesPath;
        private readonly string TemplatePath;
        private readonly IFileProvider FileProvider;

        public TemplateService(IHostEnvironment hostEnvironment)
        {
            FileProvider = hostEnvironment.ContentRootFileProvider;
            ThemesPath = Path.Combine(hostEnvironment.ContentRootPath, "Themes");
            TemplatePath = Path.Combine(hostEnvironment.ContentRootPath, "Views", "Home");
        }

        public Task AddTemplate(Stream zipStream, string name)
        {
            // The folder takes the upload's name without extension, so "dark.zip" goes to
            // Themes/dark; extracting with overwrite on replaces files from an earlier upload of
            // the same name.
            var folder = Path.Combine(ThemesPath, Path.GetFileNameWithoutExtension(name));
            using (var archive = new ZipArchive(zipStream))
            {
                archive.ExtractToDirectory(folder, true);
            }
            return Task.CompletedTask;
        }

        public Task<IEnumerable<Template>> GetThemes()
        {
            // Creates Themes if absent, so a fresh site lists no themes instead of throwing;
            // folders are ordered newest first by creation time.
            Directory.CreateDirectory(ThemesPath);
            var themes = new DirectoryInfo(ThemesPath).GetDirectories()
                .Select(x => new Template { Name = x.Name, FileName = x.Name, DateTime = x.CreationTime })
                .OrderByDescending(x => x.DateTime).ToList();
            return Task.FromResult<IEnumerable<Template>>(themes);
        }

        public Task<Template> GetTheme(string themeName, string fileName)
        {
            return Task.FromResult(Read(FindFile(Path.Combine(ThemesPath, themeName), fileName), themeName));
        }

        public async Task UpdateTheme(string fileName, string themeName, string content)
        {
            await File.WriteAllTextAsync(FindFile(Path.Combine(ThemesPath, themeName), fileName), content);
        }

        /// <summary>
        /// Copies every view of the theme into the site's template.
        /// </summary>
        public Task ApplyTemplate(string themeName)
        {
            // Views from every subfolder land flat in Views/Home by file name and overwrite
            // existing ones; views not in the theme stay, and same-named views in different
            // subfolders leave only one copy.
            foreach (var file in Directory.GetFiles(Path.Combine(ThemesPath, themeName), "*.cshtml", SearchOption.AllDirectories))
            {
                File.Copy(file, Path.Combine(TemplatePath, Path.GetFileName(file)), true);
            }
            return Task.CompletedTask;
        }

        public Task<Template> GetTemplate(string fileName)
        {
            // Files read from Views/Home always get the template name Home.
            return Task.FromResult(Read(FindFile(TemplatePath, fileName), "Home"));
        }

        public async Task UpdateTemplate(string fileName, string content)
        {
            await File.WriteAllTextAsync(FindFile(TemplatePath, fileName), content);
        }

        /// <summary>
        /// Puts a file of the site's template in place as the view of that name. The compiled
        /// views learn of the change through the content root's file watcher, so it waits for the
        /// watcher before the view is rendered.
        /// </summary>
        public async Task ApplyView(string fileName, string viewName)
        {
            var content = await File.ReadAllTextAsync(FindFile(TemplatePath, fileName));
            var view = Path.Combine(TemplatePath, viewName + ".cshtml");
            // When the view already holds this content, it skips both the write and the wait.
            if (!File.Exists(view) || await File.ReadAllTextAsync(view) != content)
            {
                var changed = new TaskCompletionSource();
                // The watch is registered before the write so the change notice cannot come too
                // early to be seen; its path is relative to the content root, matching
                // TemplatePath.
                using (FileProvider.Watch("Views/Home/" + viewName + ".cshtml").RegisterChangeCallback(_ => changed.TrySetResult(), null))
                {
                    await File.WriteAllTextAsync(view, content);
                    // Waits at most two seconds; with no notice by then it returns anyway, and the
                    // earlier view may still be rendered.
                    await Task.WhenAny(changed.Task, Task.Delay(2000));
                }
            }
        }

        /// <summary>
        /// Takes the first file whose name, with or without extension, equals fileName ignoring
        /// case, so "index" and "Index.cshtml" both find Index.cshtml. First throws
        /// InvalidOperationException when nothing matches.
        /// </summary>
        private static string FindFile(string folder, string fileName)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .First(x => Path.GetFileNameWithoutExtension(x).Equals(fileName, System.StringComparison.OrdinalIgnoreCase)
                    || Path.GetFileName(x).Equals(fileName, System.StringComparison.OrdinalIgnoreCase));
        }

        private static Template Read(string path, string name)
        {
            // DateTime is the file's last write time, while GetThemes uses folder creation time.
            return new Template { Name = name, FileName = Path.GetFileName(path), Content = File.ReadAllText(path), DateTime = File.GetLastWriteTime(path) };
        }
    }
}
