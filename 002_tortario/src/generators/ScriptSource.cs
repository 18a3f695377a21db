/*
 * Script-typed source holding the script body as text, which starts empty and is not marked as a
 * template.
 */
namespace tortario.generators
{
    public class ScriptSource : Source
    {
        public bool IsTemplate { get; set; }
        public string ScriptText { get; set; }
        
        public ScriptSource()
        {
            IsTemplate = false;
            meshSourceType = MeshSourceType.Script;
            ScriptText = "";
        }

    }
}
