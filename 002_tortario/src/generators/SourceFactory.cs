/*
 * Creates each kind of Source and gives it a key and a display name numbered from one process-wide
 * counter. CreateSource is the core: it picks the subclass and a type prefix, stamps Key and Name,
 * and advances the counter. The typed helpers call it first and then layer on a path, a name
 * override and a template flag. Because the counter is shared, numbers run across all types rather
 * than per type, and GetNextSourceKey can preview the next key without consuming it.
 */
using System.IO;

namespace tortario.generators
{
    public static class SourceFactory
    {
        /// <summary>
        /// Shared by all source types and only ever incremented, so each created source gets a
        /// distinct number for the life of the process.
        /// </summary>
        private static int nextSourceId = 1;

        public static int NextSourceId { get { return nextSourceId; } }

        /// <summary>
        /// For example, starting from 1, creating a Script gives Key "SS-1" and Name "Script 1",
        /// and a Model created next gives "MS-2" and "Model 2".
        /// </summary>
        public static Source CreateSource(MeshSourceType type)
        {
            Source source = null;
            bool generateKeys = false;
            string key = "";
            string name = "";
            //Check type and branch
            switch (type)
            {
                case MeshSourceType.Model:
                    key = "MS-" + nextSourceId.ToString();
                    name = "Model " + nextSourceId.ToString();
                    source = new ModelSource();
                    generateKeys = true;
                    break;
                case MeshSourceType.Script:
                    key = "SS-" + nextSourceId.ToString();
                    name = "Script " + nextSourceId.ToString();
                    source = new ScriptSource();
                    generateKeys = true;
                    break;
                case MeshSourceType.ProductSeries:
                    key = "SE-" + nextSourceId.ToString();
                    name = "Series " + nextSourceId.ToString();
                    source = new SeriesSource();
                    generateKeys = true;
                    break;
                case MeshSourceType.Workplane:
                    key = "WP-" + nextSourceId.ToString();
                    name = "Workplane " + nextSourceId.ToString();
                    source = new WorkplaneSource();
                    generateKeys = true;
                    break;
                // An unhandled type leaves source null and generateKeys false, so null is returned
                // and the counter does not move.
                default:
                    break;
            }

            if(generateKeys)
            {
                source.Key = key;
                source.Name = name;

                // The counter advances only after a source was built, so requesting an unhandled
                // type does not skip a number.
                nextSourceId++;
            }

            return source;
        }

        /// <summary>
        /// Builds the same key that CreateSource would assign next for this type, but reads the
        /// counter without incrementing it. The preview only holds until the next source of any
        /// type is created, and unhandled types give an empty string.
        /// </summary>
        public static string GetNextSourceKey(MeshSourceType type)
        {
            string key = "";

            switch (type)
            {
                case MeshSourceType.Model:
                    key = "MS-" + nextSourceId.ToString();
                    break;
                case MeshSourceType.Script:
                    key = "SS-" + nextSourceId.ToString();
                    break;
                case MeshSourceType.ProductSeries:
                    key = "SE-" + nextSourceId.ToString();
                    break;
                case MeshSourceType.Workplane:
                    key = "WP-" + nextSourceId.ToString();
                    break;
                default:
                    break;
            }

            return key;
        }

        #region Create Workplane Source

        /// <summary>
        /// Names the workplane after the last path segment, so a path such as "plates/base.wp"
        /// gives the name "base.wp".
        /// </summary>
        public static Source CreateWorkplaneSource(string workplanePath)
        {
            string workplaneName = Path.GetFileName(workplanePath);

            return CreateWorkplaneSource(workplanePath, workplaneName);
        }

        public static Source CreateWorkplaneSource(string workplanePath, string name)
        {
            // The cast relies on CreateSource returning a WorkplaneSource for the Workplane type.
            // An empty path leaves WorkplanePath unset, and an empty name keeps the numbered name
            // such as "Workplane 3".
            WorkplaneSource workplaneSource = (WorkplaneSource)CreateSource(MeshSourceType.Workplane);

            if (string.IsNullOrEmpty(workplanePath) == false)
            {
                workplaneSource.WorkplanePath = workplanePath;
            }

            if (string.IsNullOrEmpty(name) == false)
            {
                workplaneSource.Name = name;
            }

            return workplaneSource;
        }

        #endregion

        #region Create Script Source

        public static Source CreateScriptSource(string scriptPath, string name)
        {
            return CreateScriptSource(scriptPath, name, false);
        }

        public static Source CreateScriptSource(string scriptPath, string name, bool isTemplate)
        {
            ScriptSource scriptSource = (ScriptSource)CreateSource(MeshSourceType.Script);

            // The file is read at creation time, after the counter has already advanced, so a read
            // failure from File.ReadAllText still uses up a number. With no path, the script text
            // stays empty.
            if (string.IsNullOrEmpty(scriptPath) == false)
            {
                //Load the script text from disk
                scriptSource.ScriptText = File.ReadAllText(scriptPath);
            }

            if (string.IsNullOrEmpty(name) == false)
            {
                scriptSource.Name = name;
            }

            scriptSource.IsTemplate = isTemplate;

            return scriptSource;
        }

        /// <summary>
        /// Uses the file name as the display name and never marks the source as a template.
        /// </summary>
        public static Source CreateScriptSource(string scriptPath)
        {
            string scriptName = Path.GetFileName(scriptPath);

            return CreateScriptSource(scriptPath, scriptName, false);
        }

        #endregion

        #region Create Model Source 

        public static Source CreateModelSource(string modelPath)
        {
            string modelName = Path.GetFileName(modelPath);

            return CreateModelSource(modelPath, modelName);
        }

        #endregion

        #region Create Series Source

        public static Source CreateSeriesSource(string seriesPath)
        {
            string seriesName = Path.GetFileName(seriesPath);

            return CreateSeriesSource(seriesPath, seriesName, false);
        }

        /// <summary>
        /// SeriesPath is only stored, not read from disk. An empty path keeps the default empty
        /// string.
        /// </summary>
        public static Source CreateSeriesSource(string seriesPath, string name, bool isTemplate)
        {
            SeriesSource seriesSource = (SeriesSource)CreateSource(MeshSourceType.ProductSeries);

            if (string.IsNullOrEmpty(seriesPath) == false)
            {
                seriesSource.SeriesPath = seriesPath;


            }

            if (string.IsNullOrEmpty(name) == false)
            {
                seriesSource.Name = name;
            }

            seriesSource.IsTemplate = isTemplate;

            return seriesSource;
        }

        #endregion

        #region Create Model Source

        public static Source CreateModelSource(string modelPath, string name)
        {
            ModelSource modelSource = (ModelSource)CreateSource(MeshSourceType.Model);

            // Unlike the other helpers, this assigns the path without an emptiness check, so a
            // null or empty path is stored as given.
            modelSource.ModelPath = modelPath;

            if (string.IsNullOrEmpty(name) == false)
            {
                modelSource.Name = name;
            }

            return modelSource;
        }

        #endregion
    }
}
