/*
 * Describes one documentation file. The constructor keeps the given path and derives Name as its
 * last path component, extension included; callers set the other properties.
 */
using System.IO;

namespace tortario.common {
    public class DocumentationFile {
        public string Description { get; set; }
        public string ImagePath { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Route { get; set; }

        public DocumentationFile(string path) {
            this.Path = path;
            FileInfo file = new FileInfo(path);
            this.Name = file.Name;
        }
    }
}
