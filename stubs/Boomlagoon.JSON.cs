// Stand-in for Boomlagoon JSON (JSONObject, JSONArray, JSONValue): real parsing (through System.Text.Json) and writing.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Boomlagoon.JSON
{
	public enum JSONValueType
	{
		String,
		Number,
		Object,
		Array,
		Boolean,
		Null,
	}

	public class JSONValue
	{
		internal static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public JSONValueType Type { get; private set; }
		public string Str { get; private set; }
		public double Number { get; private set; }
		public JSONObject Obj { get; private set; }
		public JSONArray Array { get; private set; }
		public bool Boolean { get; private set; }

		public JSONValue(JSONValueType type)
		{
			Type = type;
		}

		public JSONValue(string str)
		{
			Type = JSONValueType.String;
			Str = str;
		}

		public JSONValue(double number)
		{
			Type = JSONValueType.Number;
			Number = number;
		}

		public JSONValue(JSONObject obj)
		{
			Type = JSONValueType.Object;
			Obj = obj;
		}

		public JSONValue(JSONArray array)
		{
			Type = JSONValueType.Array;
			Array = array;
		}

		public JSONValue(bool boolean)
		{
			Type = JSONValueType.Boolean;
			Boolean = boolean;
		}

		public static implicit operator JSONValue(string str) { return new JSONValue(str); }
		public static implicit operator JSONValue(double number) { return new JSONValue(number); }
		public static implicit operator JSONValue(JSONObject obj) { return new JSONValue(obj); }
		public static implicit operator JSONValue(JSONArray array) { return new JSONValue(array); }

		internal static JSONValue From(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object: return new JSONValue(JSONObject.From(e));
				case JsonValueKind.Array: return new JSONValue(JSONArray.From(e));
				case JsonValueKind.String: return new JSONValue(e.GetString());
				case JsonValueKind.Number: return new JSONValue(e.GetDouble());
				case JsonValueKind.True: return new JSONValue(true);
				case JsonValueKind.False: return new JSONValue(false);
				default: return new JSONValue(JSONValueType.Null);
			}
		}

		public override string ToString()
		{
			switch (Type)
			{
				case JSONValueType.String: return JsonSerializer.Serialize(Str, Plain);
				case JSONValueType.Number: return Number.ToString("R", CultureInfo.InvariantCulture);
				case JSONValueType.Object: return Obj.ToString();
				case JSONValueType.Array: return Array.ToString();
				case JSONValueType.Boolean: return Boolean ? "true" : "false";
				default: return "null";
			}
		}
	}

	public class JSONObject
	{
		readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();
		readonly List<string> order = new List<string>();

		public void Add(string key, JSONValue value)
		{
			if (!values.ContainsKey(key))
				order.Add(key);
			values[key] = value;
		}

		public bool ContainsKey(string key)
		{
			return values.ContainsKey(key);
		}

		public JSONValue GetValue(string key)
		{
			JSONValue value;
			values.TryGetValue(key, out value);
			return value;
		}

		public string GetString(string key)
		{
			JSONValue value = GetValue(key);
			return value == null ? string.Empty : value.Str;
		}

		public double GetNumber(string key)
		{
			JSONValue value = GetValue(key);
			return value == null ? double.NaN : value.Number;
		}

		public JSONObject GetObject(string key)
		{
			JSONValue value = GetValue(key);
			return value == null ? null : value.Obj;
		}

		public JSONArray GetArray(string key)
		{
			JSONValue value = GetValue(key);
			return value == null ? null : value.Array;
		}

		// null when the text is not a JSON object, as Boomlagoon answers.
		public static JSONObject Parse(string text)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(text ?? ""))
				{
					return doc.RootElement.ValueKind == JsonValueKind.Object ? From(doc.RootElement) : null;
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		internal static JSONObject From(JsonElement e)
		{
			JSONObject obj = new JSONObject();
			foreach (JsonProperty p in e.EnumerateObject())
				obj.Add(p.Name, JSONValue.From(p.Value));
			return obj;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("{");
			foreach (string key in order)
			{
				if (sb.Length > 1)
					sb.Append(',');
				sb.Append(JsonSerializer.Serialize(key, JSONValue.Plain)).Append(':').Append(values[key] == null ? "null" : values[key].ToString());
			}
			return sb.Append('}').ToString();
		}
	}

	public class JSONArray : IEnumerable<JSONValue>
	{
		readonly List<JSONValue> values = new List<JSONValue>();

		public int Length
		{
			get { return values.Count; }
		}

		public void Add(JSONValue value)
		{
			values.Add(value);
		}

		internal static JSONArray From(JsonElement e)
		{
			JSONArray array = new JSONArray();
			foreach (JsonElement item in e.EnumerateArray())
				array.Add(JSONValue.From(item));
			return array;
		}

		public IEnumerator<JSONValue> GetEnumerator()
		{
			return values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("[");
			for (int i = 0; i < values.Count; i++)
			{
				if (i > 0)
					sb.Append(',');
				sb.Append(values[i] == null ? "null" : values[i].ToString());
			}
			return sb.Append(']').ToString();
		}
	}
}
