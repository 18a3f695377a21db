using System.Collections.Generic;
using System.Text.Json;

namespace hosted_controls
{
	/// <summary>
	/// Several named values carried in one EngineEventArgs.EventValue, packed as a JSON object of
	/// strings, so a value may hold any character.
	/// </summary>
	public static class EventValues
	{
		public static string Pack(Dictionary<string, string> values)
		{
			return JsonSerializer.Serialize(values);
		}

		public static Dictionary<string, string> Unpack(string text)
		{
			return JsonSerializer.Deserialize<Dictionary<string, string>>(text);
		}
	}
}
