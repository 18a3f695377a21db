/*
 * Derives the application's folder layout from one root directory and prepares it on construction.
 * The constructor computes every path first, then empties the working folder, creates the folders
 * and copies a default thumbnail. That order matters because the copy needs the thumbnails folder
 * to exist. Temp, working and thumbnails live under the system temp folder, so they are shared by
 * every instance on the machine. Data and Requires are computed here but not created.
 */
using System.IO;

namespace tortario.common {
    public class AppPaths {
        /// <summary>
        /// File name used both for the source under root\scripts and for the copy inside
        /// Thumbnails.
        /// </summary>
        private const string DEFAULT_THUMBNAIL_NAME = "default-tn.png";

        private string baseSvg;
        private string content;
        private string data;
        private string generators;
        private string library;
        private string models;
        private string requires;
        private string root;
        private string scripts;
        private string svg;
        private string temp;
        private string thumbnails;
        private string working;

        public string BaseSvg { get { return baseSvg; } }
        public string Content { get { return content; } }
        public string Data { get { return data; } }
        public string Generators { get { return generators; } }
        public string Library { get { return library; } }
        public string Models { get { return models; } }
        public string Requires { get { return requires; } }
        public string Root { get { return root; } }
        public string Scripts { get { return scripts; } }
        public string Svg { get { return svg; } }
        public string Temp { get { return temp; } }
        public string Thumbnails { get { return thumbnails; } }
        public string Working { get { return working; } }

        public AppPaths(string root) {
            this.root = root;
            this.baseSvg = Path.Combine(root, "svg");
            this.content = Path.Combine(root, "content");
            this.data = Path.Combine(root, "data");
            // Library and its children nest under content, so root C:\app gives
            // C:\app\content\library\models. Svg here (inside library) is a different folder from
            // BaseSvg (root\svg).
            this.library = Path.Combine(content, "library");
            this.generators = Path.Combine(library, "generators");
            this.models = Path.Combine(library, "models");
            this.scripts = Path.Combine(library, "scripts");
            this.svg = Path.Combine(library, "svg");
            this.requires = Path.Combine(this.root, "lua");
            this.temp = Path.Combine(Path.GetTempPath(), "printerkittemp");
            this.working = Path.Combine(this.temp, "working");
            this.thumbnails = Path.Combine(this.temp, "thumbnails");
            ClearTemp();
            CreatePaths();
            SetupDefaultThumbnail();
        }

        /// <summary>
        /// Only the working folder is emptied. Thumbnails survive between constructions.
        /// </summary>
        private void ClearTemp() {
            ClearTempChildPath(working);
        }

        private void ClearTempChildPath(string path) {
            if (Directory.Exists(path)) {
                // The recursive delete removes the folder with all its contents, and CreatePaths
                // then recreates it empty.
                Directory.Delete(path, true);
            }
        }

        private void CreatePaths() {
            // CreateDirectory also creates missing parents and does nothing for folders that
            // already exist.
            Directory.CreateDirectory(root);
            Directory.CreateDirectory(baseSvg);
            Directory.CreateDirectory(content);
            Directory.CreateDirectory(thumbnails);
            Directory.CreateDirectory(working);
            Directory.CreateDirectory(library);
            Directory.CreateDirectory(generators);
            Directory.CreateDirectory(models);
            Directory.CreateDirectory(scripts);
            Directory.CreateDirectory(svg);
        }

        private void SetupDefaultThumbnail() {
            // The source sits directly under root\scripts, not under the library's scripts folder.
            // File.Copy throws if the source is missing, so construction fails in that case.
            string source = Path.Combine(root, "scripts", DEFAULT_THUMBNAIL_NAME);
            string destination = Path.Combine(thumbnails, DEFAULT_THUMBNAIL_NAME);
            // Overwrite is true so a thumbnail left from an earlier run does not make the copy
            // throw.
            File.Copy(source, destination, true);
        }
    }
}
