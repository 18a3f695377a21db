namespace tortario.generators
{
    /// <summary>
    /// Common fields for all sources; subclasses fix the type in their constructors.
    /// </summary>
    public abstract class Source
    {
        protected MeshSourceType meshSourceType;
        public bool IsInLibrary { get; set; }
        public int ViewId { get; set; }
        
        public string DisplayName { get; set; }//Items in the shape properites window
        public string Name { get; set; }//Nice name for selecting in the explorer
        public string Key { get; set; }//Key for finding sources, indexing in the library... unq key
        public string InstanceKey { get; set; }//Key for finding instance of a source if it already exists in a set
        public string ThumbnailPath { get; set; }//Path to previously generated thumbnail (if it exists)
        public string WorkingPath { get; set; }//Path to where library items are stored on disk

        public MeshSourceType SourceType { get { return meshSourceType; } }
    }
}
