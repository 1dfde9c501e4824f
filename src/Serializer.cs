using System.Text.Json;

/// <summary>
/// Turns save data (public fields and properties of classes and structs) into a JSON string and back.
/// </summary>
public static class Serializer
{
	static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

	public static string SerializeObject<T>(T data)
	{
		return JsonSerializer.Serialize(data, options);
	}

	public static T DeserializeObject<T>(string text)
	{
		return JsonSerializer.Deserialize<T>(text, options);
	}
}
