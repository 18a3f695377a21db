/*
 * Actions a NavigationCommand can request: open, create or run a source, or show documentation.
 */
namespace tortario.common
{
    public enum NavigationCommandType
    {
        OpenModel,
        OpenScript,
        OpenSeries,
        OpenWorkplane,
        NewScript,
        NewSeries,
        NewWorkplane,
        RunScript,
        RunSeries,
        ViewDocumentation
    }
}
