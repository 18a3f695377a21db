/*
 * Loads a catalogue of documentation pages when constructed and answers lookups by route. The
 * constructor scans the "documentation" folder for "*.config.json" files, each holding a JSON list
 * of page descriptions. It rewrites each page's paths against that folder and stores the pages
 * keyed by lowercased route. It then passes every loaded page to a search index. Callers can check
 * or fetch a route, read its Markdown from disk, or get the home page, which defaults to
 * "landing-page.md".
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace tortario.common
{
    public class DocumentationFiles
    {
        public Dictionary<string, DocumentationFile> Documents { get; set; }
        public DocumentationIndex Index { get; set; }

        public string HomePageRoute { get; set; }
        public DocumentationFile HomePage => GetHomePage();



        private string CONFIG_EXT = ".config.json";
        private string DEFAULT_HOME_PAGE_ROUTE = "landing-page.md";


        /// <summary>
        /// The folder is resolved against the application's base directory, not the working
        /// directory, so it must sit beside the executable.
        /// </summary>
        private string DOCUMENTATION_FOLDER =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "documentation");


        public DocumentationFiles()
        {
            Documents = new Dictionary<string, DocumentationFile>();
            Index = new DocumentationIndex();

            HomePageRoute = DEFAULT_HOME_PAGE_ROUTE;

            // Documents must be filled first, because LoadIndex builds the index from them.
            LoadDocuments(DOCUMENTATION_FOLDER);
            LoadIndex();
        }


        private void LoadDocuments(string folder)
        {
            string searchPattern = $"*{CONFIG_EXT}";
            // Only files directly in the folder match; subfolders are not searched.
            string[] configFiles = Directory.GetFiles(folder, searchPattern);

            foreach (string configFile in configFiles)
            {
                string configFileText = File.ReadAllText(configFile);

                List<DocumentationFile> foundConfigs = 
                    JsonConvert.DeserializeObject
                    <List<DocumentationFile>>(configFileText);


                foreach (DocumentationFile foundDocument in foundConfigs)
                {
                    foundDocument.Path = Path.Combine(DOCUMENTATION_FOLDER, foundDocument.Path);
                    // Keys are stored lowercased, so HasRoute and the lookups below match only
                    // lowercase routes.
                    foundDocument.Route = foundDocument.Route.ToLower();

                    if (!string.IsNullOrEmpty(foundDocument.ImagePath))
                    {
                        foundDocument.ImagePath = Path.Combine(
                            DOCUMENTATION_FOLDER, foundDocument.ImagePath);
                    }
                    // A route repeated within or across config files makes Add throw.
                    Documents.Add(foundDocument.Route, foundDocument);
                }
            }
        }

        private void LoadIndex()
        {
            Index = new DocumentationIndex();
            List<DocumentationFile> documents = Documents.Values.ToList();
            Index.Load(documents);
        }


        public bool HasRoute(string route)
        {
            return Documents.ContainsKey(route);
        }

        private DocumentationFile GetHomePage()
        {
            return GetRouteDocument(HomePageRoute);
        }

        public string GetRouteMarkdown(string route)
        {
            if (HasRoute(route))
            {
                return File.ReadAllText(Documents[route].Path);
            }

            // An unknown route yields an empty string rather than an error.
            return "";
        }

        public DocumentationFile GetRouteDocument(string route)
        {
            if (HasRoute(route))
            {
                return Documents[route];
            }

            return null;
        }
    }
}
