/*
 * Severity of a status message, from information up to error.
 */
namespace tortario.controls
{
    public enum StatusType
    {
        Info,
        Message,
        Warning,
        Error
    }
}
