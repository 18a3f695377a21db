/*
 * Init(rootFolder, userFolder) must run before the other members. It sets AppPaths, which the
 * model list, user settings and library methods all use to build their paths. It then loads the
 * model list, appends the library items, reads the user settings and scans the fonts, in that
 * order. The library methods re-read the library file, change it in memory and write it back
 * whole, so they do not update the in-memory ModelList. A missing shipped model list makes Init
 * throw.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace tortario.common
{
    /// <summary>
    /// State the whole program shares. Init reads the model list shipped beside the executable with
    /// the items saved to the library, the user settings (the shipped defaults until the user saves
    /// his own) and the font folders.
    /// Until Init runs every member holds an empty default, except AppPaths, which is null.
    /// </summary>
    public static class Settings
    {
        private const string MODEL_LIST_FILE = "modellist.json";
        private const string USER_SETTINGS_FILE = "user_settings.json";
        private const string LIBRARY_FILE = "library.json";
        private const string DEFAULT_FONT_KEY = "arial";
        /// <summary>
        /// Extensions are compared after lower-casing, so ".TTF" matches as well.
        /// </summary>
        private static readonly string[] FONT_EXTENSIONS = { ".ttf", ".otf" };

        /// <summary>
        /// Set by Init. SaveUserSettings writes here, and LoadUserSettings prefers this file over
        /// the shipped copy.
        /// </summary>
        private static string userSettingsPath;

        public static AppPaths AppPaths { get; private set; }
        public static List<string> FontFolderPaths { get; private set; } = new List<string>();
        public static SortedDictionary<string, FontFile> FontFiles { get; private set; } =
            new SortedDictionary<string, FontFile>(StringComparer.OrdinalIgnoreCase);
        public static string DefaultFontKey { get; private set; } = "";
        public static bool IsRegistered { get; set; }
        public static ModelList ModelList { get; private set; } = new ModelList() { Items = new List<ModelListItem>() };
        public static UserSettings UserSettings { get; private set; } = new UserSettings();
        public static PlaneClipboard PlaneClipboard { get; } = new PlaneClipboard();

        /// <summary>
        /// Uses the executable's folder for the shipped files and a subfolder of the roaming
        /// application data folder for the user settings.
        /// </summary>
        public static void Init()
        {
            string userFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrinterKit");
            Init(AppDomain.CurrentDomain.BaseDirectory, userFolder);
        }

        /// <summary>
        /// rootFolder holds the shipped files; userFolder is where the user settings are written.
        /// </summary>
        public static void Init(string rootFolder, string userFolder)
        {
            // AppPaths must exist before the loads below, because LoadModelList, LoadUserSettings
            // and LibraryFilePath build their paths from it.
            AppPaths = new AppPaths(rootFolder);
            userSettingsPath = Path.Combine(userFolder, USER_SETTINGS_FILE);

            // The list is replaced from the file, so a second Init does not add the library items
            // twice.
            ModelList = LoadModelList(rootFolder);
            // Items saved to the library come back under their library key, listed like the defaults.
            foreach (ModelListItem item in LoadLibrary().Items)
            {
                // Giving the item its own key as LibraryKey lets a later SaveItemToLibrary
                // overwrite this same entry instead of adding one under a new Guid.
                item.LibraryKey = item.Key;
                item.IsDefault = true;
                ModelList.Items.Add(item);
            }
            UserSettings = LoadUserSettings();
            LoadFonts();
        }

        /// <summary>
        /// Relative item and thumbnail paths are made absolute against rootFolder.
        /// </summary>
        private static ModelList LoadModelList(string rootFolder)
        {
            // The list is read from the content folder, and a missing file throws. rootFolder is
            // used only to resolve the paths inside the list.
            string text = File.ReadAllText(Path.Combine(AppPaths.Content, MODEL_LIST_FILE));
            ModelList modelList = ModelList.FromContent(text);

            foreach (ModelListItem item in modelList.Items)
            {
                if (!string.IsNullOrEmpty(item.Path))
                {
                    // With rootFolder C:\App\ and Path "models\cube.stl" the result is
                    // C:\App\models\cube.stl. An already absolute Path is kept, because
                    // Path.Combine drops rootFolder in that case, and GetFullPath resolves any
                    // ".." segments.
                    item.Path = Path.GetFullPath(Path.Combine(rootFolder, item.Path));
                }
                if (!string.IsNullOrEmpty(item.ThumbnailPath))
                {
                    item.ThumbnailPath = Path.GetFullPath(Path.Combine(rootFolder, item.ThumbnailPath));
                }
            }

            return modelList;
        }

        private static UserSettings LoadUserSettings()
        {
            string path = userSettingsPath;
            // Until the user has saved once, the shipped defaults file in the content folder is
            // read instead.
            if (!File.Exists(path))
            {
                path = Path.Combine(AppPaths.Content, USER_SETTINGS_FILE);
            }

            // Newtonsoft sets only the members present in the JSON, so any member the file lacks
            // keeps its UserSettings constructor default.
            return JsonConvert.DeserializeObject<UserSettings>(File.ReadAllText(path));
        }

        public static void SaveUserSettings()
        {
            // Creates the user folder on the first save; if the folder already exists, nothing
            // happens.
            Directory.CreateDirectory(Path.GetDirectoryName(userSettingsPath));
            File.WriteAllText(userSettingsPath, JsonConvert.SerializeObject(UserSettings, Formatting.Indented));
        }

        /// <summary>
        /// Keys are the font file names without extension; the first file of a name wins.
        /// </summary>
        private static void LoadFonts()
        {
            // Fresh collections on each run keep fonts from an earlier Init from lingering.
            FontFolderPaths = new List<string>();
            FontFiles = new SortedDictionary<string, FontFile>(StringComparer.OrdinalIgnoreCase);

            // Only the system fonts folder is scanned. If it does not exist, no font is found and
            // DefaultFontKey ends up as "".
            string systemFonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            if (Directory.Exists(systemFonts))
            {
                FontFolderPaths.Add(systemFonts);
            }

            foreach (string folder in FontFolderPaths)
            {
                foreach (string file in Directory.GetFiles(folder))
                {
                    string key = Path.GetFileNameWithoutExtension(file);
                    // The case-insensitive comparer maps "Arial.ttf" and "arial.otf" to one key,
                    // and the one GetFiles lists first is kept.
                    if (FONT_EXTENSIONS.Contains(Path.GetExtension(file).ToLower()) && !FontFiles.ContainsKey(key))
                    {
                        FontFiles.Add(key, new FontFile()
                        {
                            Key = key,
                            Name = key,
                            Path = file,
                            SourceName = folder
                        });
                    }
                }
            }

            // Prefers "arial" in any case. Otherwise it takes the first key in case-insensitive
            // sorted order, or "" when no font was found.
            DefaultFontKey = FontFiles.ContainsKey(DEFAULT_FONT_KEY) ? DEFAULT_FONT_KEY : FontFiles.Keys.FirstOrDefault() ?? "";
        }

        #region Library

        /// <summary>
        /// Recomputed on each use from AppPaths, so it needs Init to have run.
        /// </summary>
        private static string LibraryFilePath => Path.Combine(AppPaths.Library, LIBRARY_FILE);

        private static ModelList LoadLibrary()
        {
            // A missing library file means an empty library, not an error, so the first save
            // creates the file.
            if (!File.Exists(LibraryFilePath))
            {
                return new ModelList() { Items = new List<ModelListItem>() };
            }

            return ModelList.FromContent(File.ReadAllText(LibraryFilePath));
        }

        private static void SaveLibrary(ModelList library)
        {
            // StringEnumConverter writes enum members as their names rather than as numbers.
            File.WriteAllText(LibraryFilePath,
                JsonConvert.SerializeObject(library, Formatting.Indented, new StringEnumConverter()));
        }

        /// <summary>
        /// Writes the item to the library list under its library key (a new one when it has none)
        /// and returns that key.
        /// </summary>
        public static string SaveItemToLibrary(ModelListItem item)
        {
            // An item never saved before gets a new Guid; a saved one keeps its key, so its entry
            // is overwritten.
            string libraryKey = string.IsNullOrEmpty(item.LibraryKey) ? Guid.NewGuid().ToString() : item.LibraryKey;

            ModelList library = LoadLibrary();
            // Removing any entry with the same key first turns the add into an overwrite, so a key
            // is never listed twice.
            library.Items.RemoveAll(i => i.Key == libraryKey);
            // Only these fields are copied, and the copy is marked IsLibraryItem. The given item's
            // LibraryKey is not changed here, so the caller must keep the returned key to save to
            // the same entry again.
            library.Items.Add(new ModelListItem()
            {
                Key = libraryKey,
                Name = item.Name,
                Category = item.Category,
                Description = item.Description,
                Path = item.Path,
                IsLibraryItem = true,
                IsTemplate = item.IsTemplate,
                MeshType = item.MeshType,
                ThumbnailPath = item.ThumbnailPath,
                WorkingPath = item.WorkingPath
            });
            SaveLibrary(library);

            return libraryKey;
        }

        public static void RemoveItemFromLibrary(ModelListItem item)
        {
            ModelList library = LoadLibrary();
            // An item without a LibraryKey removes only entries whose Key has that same empty
            // value. The file is rewritten either way.
            library.Items.RemoveAll(i => i.Key == item.LibraryKey);
            SaveLibrary(library);
        }

        #endregion
    }
}
