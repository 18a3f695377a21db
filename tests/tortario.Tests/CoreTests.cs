/*
 * Runs the program's core code against real files and a local socket: Settings.Init reads the
 * files shipped in the test output folder, with a fresh temp folder for the user's files, and the
 * static Settings it fills are what most tests then read, so Init has to come first. Other tests
 * check source creation through one shared SourceFactory counter, model list parsing,
 * documentation routes and licence registration against a one-shot TCP server. The rest cover
 * editor undo and redo, folder set-up under AppPaths and saving to the library.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using tortario.common;
using tortario.generators;
using Xunit;

namespace tortario.Tests
{
    public class CoreTests
    {
        private static string NewTempFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call makes a folder no
            // other test uses; the folders are not deleted afterwards.
            string folder = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        // Settings.Init on the files shipped beside the program; the user folder is a fresh one.
        private static string InitOnShippedFiles()
        {
            // The user folder is returned so a test can call Init on it again to act as the next
            // start of the program.
            string userFolder = NewTempFolder();
            Settings.Init(AppContext.BaseDirectory, userFolder);
            return userFolder;
        }

        // Start-up: the model list, user settings defaults and paths the program starts with.
        [Fact]
        public void StartUp_InitReadsShippedModelListAndUserSettingsDefaults()
        {
            InitOnShippedFiles();

            // First throws if the shipped list has no item in this category, so the test fails
            // here rather than on a null item.
            ModelListItem example = Settings.ModelList.Items.First(i => i.Category == "Scripts/Examples");
            Assert.Equal(MeshSourceType.Script, example.MeshType);
            Assert.True(File.Exists(example.Path));
            Assert.True(File.Exists(example.ImagePath));
            Assert.Contains(Settings.ModelList.Items, i => i.IsDefault);

            // Colours must be '#' followed by exactly six hex digits, for example "#C0C0C0".
            Assert.Matches("^#[0-9A-Fa-f]{6}$", Settings.UserSettings.ViewBackgroundColor);
            Assert.Matches("^#[0-9A-Fa-f]{6}$", Settings.UserSettings.ViewModelColor);
            Assert.Equal("", Settings.UserSettings.ScriptImportPath);
            Assert.Equal(12, Settings.UserSettings.ScriptFontSize);
            Assert.NotNull(Settings.DefaultFontKey);
            // Init leaves the default thumbnail in the thumbnails folder, as the AppPaths test
            // below shows the constructor copies it there.
            Assert.True(File.Exists(Path.Combine(Settings.AppPaths.Thumbnails, "default-tn.png")));
        }

        // Edit > User Settings: saved values are read back by the next start.
        [Fact]
        public void UserSettings_SavedValuesAreReadBack()
        {
            string userFolder = InitOnShippedFiles();
            Settings.UserSettings.ViewBackgroundColor = "#112233";
            Settings.UserSettings.ScriptImportPath = "/tmp/imports";
            Settings.UserSettings.ScriptFontSize = 16;
            Settings.SaveUserSettings();

            // A second Init on the same user folder reads back only what SaveUserSettings wrote;
            // ViewModelColor was never set, so its default "#C0C0C0" is expected below.
            Settings.Init(AppContext.BaseDirectory, userFolder);

            Assert.Equal("#112233", Settings.UserSettings.ViewBackgroundColor);
            Assert.Equal("#C0C0C0", Settings.UserSettings.ViewModelColor);
            Assert.Equal("/tmp/imports", Settings.UserSettings.ScriptImportPath);
            Assert.Equal(16, Settings.UserSettings.ScriptFontSize);
        }

        [Fact]
        public void UserSettings_NullOrMissingValuesKeepDefaults()
        {
            // An explicit null for script_import_path and a missing font size both leave the
            // default values: "" and 12.
            UserSettings settings = JsonConvert.DeserializeObject<UserSettings>("{\"script_import_path\": null}");

            Assert.Equal("", settings.ScriptImportPath);
            Assert.Equal(12, settings.ScriptFontSize);
        }

        // File > New of each kind: one MeshSourceType per kind, keys from one shared counter.
        [Fact]
        public void SourceFactory_NewSourcePerTypeSharesOneCounter()
        {
            // The counter is static and shared by every source made anywhere, so expected keys are
            // built from its current value. GetNextSourceKey only reads it ahead, since the model
            // made next still gets the same id. With id 7 the four sources get MS-7, SS-8, SE-9
            // and WP-10.
            int id = SourceFactory.NextSourceId;
            Assert.Equal("MS-" + id, SourceFactory.GetNextSourceKey(MeshSourceType.Model));

            Source model = SourceFactory.CreateSource(MeshSourceType.Model);
            Source script = SourceFactory.CreateSource(MeshSourceType.Script);
            Source series = SourceFactory.CreateSource(MeshSourceType.ProductSeries);
            Source workplane = SourceFactory.CreateSource(MeshSourceType.Workplane);

            Assert.Equal(("MS-" + id, "Model " + id), (model.Key, model.Name));
            Assert.Equal(("SS-" + (id + 1), "Script " + (id + 1)), (script.Key, script.Name));
            Assert.Equal(("SE-" + (id + 2), "Series " + (id + 2)), (series.Key, series.Name));
            Assert.Equal(("WP-" + (id + 3), "Workplane " + (id + 3)), (workplane.Key, workplane.Name));
            Assert.Equal(MeshSourceType.ProductSeries, series.SourceType);
        }

        [Fact]
        public void SourceFactory_UnknownTypeGivesNoSourceAndKeepsCounter()
        {
            // For Unknown, CreateSource gives null and GetNextSourceKey gives "", and neither call
            // moves the counter.
            int id = SourceFactory.NextSourceId;

            Assert.Null(SourceFactory.CreateSource(MeshSourceType.Unknown));
            Assert.Equal("", SourceFactory.GetNextSourceKey(MeshSourceType.Unknown));
            Assert.Equal(id, SourceFactory.NextSourceId);
        }

        // View > Example Scripts: opening the shipped example reads its text.
        [Fact]
        public void SourceFactory_ExampleScriptSourceReadsTheFile()
        {
            InitOnShippedFiles();
            // The first Script item in the shipped list; its IsTemplate flag is passed on
            // unchanged.
            ModelListItem example = Settings.ModelList.Items.First(i => i.MeshType == MeshSourceType.Script);

            var source = (ScriptSource)SourceFactory.CreateScriptSource(example.Path, example.Name, example.IsTemplate);

            Assert.Equal(File.ReadAllText(example.Path), source.ScriptText);
            Assert.Equal(example.Name, source.Name);
        }

        [Fact]
        public void SourceFactory_OpenedFilesAreNamedAfterTheFile()
        {
            // An opened file's source is named after the file name part of its path; directories
            // are dropped.
            Assert.Equal("part.stl", SourceFactory.CreateModelSource("/models/part.stl").Name);
            Assert.Equal("a.ejson", ((SeriesSource)SourceFactory.CreateSeriesSource("/s/a.ejson")).Name);
            // An empty path gives a workplane with a null WorkplanePath and a generated "Workplane
            // N" name taken from the counter.
            var workplane = (WorkplaneSource)SourceFactory.CreateWorkplaneSource("");
            Assert.Null(workplane.WorkplanePath);
            Assert.StartsWith("Workplane ", workplane.Name);
        }

        [Fact]
        public void ModelList_ReadsMeshTypeNamesInAnyCaseAndNumbers()
        {
            // mesh_type is read case-insensitively as a name ("productSeries", "SCRIPT") or as a
            // number; 3 maps to Workplane, and thumbnail_path fills ImagePath.
            ModelList list = ModelList.FromContent(
                "{\"items\":[{\"name\":\"a\",\"mesh_type\":\"productSeries\"},{\"name\":\"b\",\"mesh_type\":\"SCRIPT\"}," +
                "{\"name\":\"c\",\"mesh_type\":3},{\"name\":\"d\",\"mesh_type\":\"script\",\"thumbnail_path\":\"t.png\"}]}");

            Assert.Equal(MeshSourceType.ProductSeries, list.Items[0].MeshType);
            Assert.Equal(MeshSourceType.Workplane, list.Items[2].MeshType);
            // Script template items come back in list order: "b" and "d" are the two Script
            // entries.
            Assert.Equal(new[] { "b", "d" }, list.GetScriptTemplateItems().Select(i => i.Name));
            Assert.Equal("t.png", list.Items[3].ImagePath);
            Assert.Equal("Series", list.Items[0].SourceType);
        }

        // View > Documentation: the shipped pages and the routes the program names.
        [Fact]
        public void Documentation_FindsShippedPages()
        {
            // The constructor loads the shipped pages, and the index holds one entry per document.
            var files = new DocumentationFiles();

            Assert.Equal("landing-page.md", files.HomePage.Route);
            Assert.Contains("Workplane", files.GetRouteMarkdown("workplane/cheatsheet.md"));
            Assert.Equal(files.Documents.Count, files.Index.Entries.Count);
        }

        [Fact]
        public void Documentation_UnknownRouteGivesNothing()
        {
            var files = new DocumentationFiles();

            // An unknown route gives "" for markdown and null for the document rather than
            // throwing.
            Assert.Equal("", files.GetRouteMarkdown("no/such-page.md"));
            Assert.Null(files.GetRouteDocument("no/such-page.md"));
            // Route lookup is case-sensitive: this differs from "landing-page.md" only in case.
            Assert.False(files.HasRoute("Landing-Page.md"));
        }

        // Help > Registration: a licence server that refuses the key.
        [Fact]
        public async Task LicenseServer_RefusedKeyIsNoSuccess()
        {
            // Port 0 lets the operating system pick a free port, which is read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task serve = Task.Run(async () =>
            {
                using (TcpClient client = await listener.AcceptTcpClientAsync())
                using (NetworkStream stream = client.GetStream())
                {
                    // Reads up to the end of the JSON body before answering.
                    var request = new StringBuilder();
                    var buffer = new byte[4096];
                    int count;
                    // Reads until the request holds a '}', the end of the JSON body, or the client
                    // closes the connection (count 0), so the reply is sent only after the whole
                    // request is in and the loop cannot spin on a closed stream.
                    do
                    {
                        count = await stream.ReadAsync(buffer, 0, buffer.Length);
                        request.Append(Encoding.ASCII.GetString(buffer, 0, count));
                    }
                    while (count > 0 && !request.ToString().Contains("}"));
                    string body = "{\"status\":\"refused\"}";
                    // Content-Length is body.Length because ASCII gives one byte per character;
                    // Connection: close ends the exchange after this reply.
                    byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Type: application/json\r\n" +
                        $"Content-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}");
                    await stream.WriteAsync(reply, 0, reply.Length);
                }
            });

            // A 403 answer does not make Register throw; it returns a response whose status is
            // "refused", and the test only checks it is not "success" in any case.
            LicenseResponse response = await new LicenseServer("127.0.0.1", port).Register("KEY-1");
            // Awaiting the server task brings any server-side exception into the test before the
            // listener is stopped.
            await serve;
            listener.Stop();

            Assert.NotEqual("success", response.Status.ToLower());
        }

        [Fact]
        public async Task LicenseServer_ClosedConnectionThrows()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task serve = Task.Run(async () =>
            {
                // The connection is accepted and closed at once with no reply, so the HTTP call
                // fails and Register passes on an HttpRequestException.
                using (TcpClient client = await listener.AcceptTcpClientAsync())
                {
                }
            });

            await Assert.ThrowsAsync<HttpRequestException>(() => new LicenseServer("127.0.0.1", port).Register("KEY-1"));
            await serve;
            listener.Stop();
        }

        [Fact]
        public void EditorHistory_UndoRedoAndAddAfterUndoDropsRedo()
        {
            var history = new EditorHistory();
            Assert.False(history.Undo());

            history.AddHistoryItem(new EditorHistoryItem("a"));
            history.AddHistoryItem(new EditorHistoryItem("b"));
            history.AddHistoryItem(new EditorHistoryItem("c"));
            // After adding a, b and c the current item is a separate one with empty text. Undo
            // steps to b and then to a, and a third Undo fails: two steps back for three items.
            Assert.Equal("", history.CurrentItem.JsonText);

            Assert.True(history.Undo());
            Assert.Equal("b", history.CurrentItem.JsonText);
            Assert.True(history.Undo());
            Assert.False(history.Undo());
            Assert.Equal("a", history.CurrentItem.JsonText);

            // Adding after an undo drops what could be redone, so Undo goes back to a and Redo
            // comes forward to the new item d.
            history.AddHistoryItem(new EditorHistoryItem("d"));
            Assert.False(history.CanRedo);
            Assert.True(history.Undo());
            Assert.Equal("a", history.CurrentItem.JsonText);
            Assert.True(history.Redo());
            Assert.Equal("d", history.CurrentItem.JsonText);
        }

        [Fact]
        public void AppPaths_CreatesFoldersAndCopiesDefaultThumbnail()
        {
            string root = NewTempFolder();
            Directory.CreateDirectory(Path.Combine(root, "scripts"));
            // A fake install root that holds only scripts/default-tn.png, with "png" as its text.
            File.WriteAllText(Path.Combine(root, "scripts", "default-tn.png"), "png");

            // The constructor creates content/library/scripts under the root, sets Requires to
            // root/lua without creating Data, and copies the thumbnail into Thumbnails.
            var paths = new AppPaths(root);

            Assert.True(Directory.Exists(Path.Combine(root, "content", "library", "scripts")));
            Assert.Equal(Path.Combine(root, "lua"), paths.Requires);
            Assert.False(Directory.Exists(paths.Data));
            Assert.Equal("png", File.ReadAllText(Path.Combine(paths.Thumbnails, "default-tn.png")));
        }

        [Fact]
        public void AppPaths_MissingDefaultThumbnailThrows()
        {
            // Without scripts/default-tn.png the constructor throws; ThrowsAny also accepts
            // subclasses such as FileNotFoundException.
            Assert.ThrowsAny<IOException>(() => new AppPaths(NewTempFolder()));
        }

        [Fact]
        public void Library_SaveKeepsOneEntryPerKeyIsListedAtStartAndRemoveDropsIt()
        {
            InitOnShippedFiles();
            var item = new ModelListItem() { Name = "Part", MeshType = MeshSourceType.Model, Category = "Models/Library" };
            string libraryFile = Path.Combine(Settings.AppPaths.Library, "library.json");

            // The first save gives the item its key; saving again with that key returns the same
            // key and leaves a single entry with it in library.json.
            item.LibraryKey = Settings.SaveItemToLibrary(item);
            Assert.Equal(item.LibraryKey, Settings.SaveItemToLibrary(item));
            Assert.Single(ModelList.FromContent(File.ReadAllText(libraryFile)).Items, i => i.Key == item.LibraryKey);

            // The next start lists it under its library key.
            InitOnShippedFiles();
            // This Init uses a new user folder, yet the saved item is still listed, as a default
            // item in its category, so library.json is not kept in the user folder.
            Assert.Single(Settings.ModelList.Items, i => i.LibraryKey == item.LibraryKey && i.Category == "Models/Library" && i.IsDefault);

            // Removing drops the entry from library.json so it is gone for later starts.
            Settings.RemoveItemFromLibrary(item);
            Assert.DoesNotContain(ModelList.FromContent(File.ReadAllText(libraryFile)).Items, i => i.Key == item.LibraryKey);
        }
    }
}
