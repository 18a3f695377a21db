namespace tortario.common
{
    /// <summary>
    /// Base of the classes read from JSON files.
    /// </summary>
    public class JsonFile
    {
    }
}
