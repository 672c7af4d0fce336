// Replaces the JSONObject plugin: read-only lookup by key and string values, parsed by System.Text.Json.
using System.Text.Json;

public class JSONObject
{
	JsonElement element;

	JSONObject(JsonElement e) { element = e; }
	public JSONObject(string json) { using (JsonDocument d = JsonDocument.Parse(json)) element = d.RootElement.Clone(); }

	/// <summary>The member named key, or null when this is not an object or has no such member.</summary>
	public JSONObject this[string key] {
		get { JsonElement v; return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out v) ? new JSONObject(v) : null; }
	}

	/// <summary>The string value, null when this is not a string.</summary>
	public string str { get { return element.ValueKind == JsonValueKind.String ? element.GetString() : null; } }
}
