/*
 * Pairs a navigation kind with one text value; both are fixed at construction and read-only
 * afterwards.
 */
namespace tortario.common
{
    public class NavigationCommand
    {
        public NavigationCommandType CommandType { get; }
        public string Value { get; }

        public NavigationCommand(NavigationCommandType commandType, string value)
        {
            CommandType = commandType;
            Value = value;
        }
    }
}
