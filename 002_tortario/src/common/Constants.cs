/*
 * Fixed display labels for the four item kinds, as compile-time constants copied into each place
 * that uses them.
 */
namespace tortario.common
{
    public static class Constants
    {
        public const string Item_Label_Model = "Model";
        public const string Item_Label_Script = "Script";
        public const string Item_Label_Series = "Series";
        public const string Item_Label_Workplane = "Workplane";
    }
}
