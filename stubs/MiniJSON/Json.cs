// Stand-in for MiniJSON (the single-file JSON script): Json.Deserialize over Newtonsoft.Json, giving MiniJSON's shapes.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		// Objects as Dictionary<string, object>, arrays as List<object>, integers as long, reals as double; null when not JSON.
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
				{
					JToken token = JToken.ReadFrom(reader);
					while (reader.Read())
					{
						if (reader.TokenType != JsonToken.Comment)
						{
							return null;
						}
					}
					return Convert(token);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Convert(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var dict = new Dictionary<string, object>();
					foreach (JProperty p in ((JObject)token).Properties())
					{
						dict[p.Name] = Convert(p.Value);
					}
					return dict;
				case JTokenType.Array:
					var list = new List<object>();
					foreach (JToken t in (JArray)token)
					{
						list.Add(Convert(t));
					}
					return list;
				case JTokenType.Integer:
					object v = ((JValue)token).Value;
					// Integers past long's range come back as double; MiniJSON's long.TryParse
					// gives 0 for them.
					return v is System.Numerics.BigInteger b ? (object)(double)b : System.Convert.ToInt64(v);
				case JTokenType.Float:
					return System.Convert.ToDouble(((JValue)token).Value);
				case JTokenType.Boolean:
					return (bool)token;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return ((JValue)token).Value?.ToString();
			}
		}
	}
}
