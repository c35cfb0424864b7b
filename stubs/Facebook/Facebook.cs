// Stand-in for the Facebook SDK: the signed-in user's access token and its MiniJSON parser, which
// hands on to System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public static class FB
{
	public static string AccessToken = string.Empty;
}

namespace Facebook.MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, numbers long or double
		/// </summary>
		public static object Deserialize(string json)
		{
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return Convert(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static object Convert(JsonElement element)
		{
			switch (element.ValueKind)
			{
			case JsonValueKind.Object:
				return element.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
			case JsonValueKind.Array:
				return element.EnumerateArray().Select(Convert).ToList();
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long integer;
				return element.TryGetInt64(out integer) ? (object)integer : element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}
	}
}
