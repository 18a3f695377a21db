namespace tortario.common
{
    /*
     * Purpose: To store information about internal paths used by the application.
     */
    public class AppPaths
    {
        // properties
        public string Root { get; set; }
        public string Working { get; set; }
        public string Content { get; set; }
        public string Temp { get; set; }
        public string Models { get; set; }
        public string Generators { get; set; }

        public string Thumbnails { get; set; }

        public string Svg { get; set; }
        /// <summary>
        /// Folder the engine loads its SVG library from at setup; Svg is passed to the engine
        /// separately, as SvgPath.
        /// </summary>
        public string BaseSvg { get; set; }
        public string Scripts { get; set; }

    }
}
