using System.Collections.Generic;
using System;
using Newtonsoft.Json;

/// <summary>
/// Reads profile dictionaries so whole numbers that fit come back as Int32 rather than Json.NET's default
/// Int64, keeping int reads valid.
/// </summary>
public class ProfileInt32Converter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(Dictionary<string, object>);
	}

	public override bool CanWrite
	{
		get { return false; }
	}

	public override object ReadJson(JsonReader reader,
		Type objectType,
		object existingValue, JsonSerializer serializer)
	{
		var d = new Dictionary<string, object>(StringComparer.Ordinal);
		// Steps past the StartObject token to the first property name.
		reader.Read();

		while (reader.TokenType == JsonToken.PropertyName)
		{
			var t = reader.Value as string;
			reader.Read();
			object o;
			if (reader.TokenType == JsonToken.Integer)
			{
				// Values outside the 32-bit range stay as Json.NET read them.
				var l = reader.Value as long?;
				o = (l.HasValue && l.Value >= int.MinValue && l.Value <= int.MaxValue) ? (object)Convert.ToInt32(l.Value) : reader.Value;
			}
			else
			{
				o = serializer.Deserialize(reader);
			}
			// Add throws if the JSON repeats a key.
			d.Add(t, o);
			// Moves to the next property name; the loop ends on EndObject.
			reader.Read();
		}
		return d;
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		throw new NotSupportedException();
	}
}
