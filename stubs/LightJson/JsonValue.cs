// A small replacement for the LightJson library, handing on to Newtonsoft.Json: JsonValue, JsonObject and
// JsonArray with the members the program calls. A JsonValue wraps a JToken, so a value read through an
// indexer is the same node as in its parent and setting into it changes the whole document.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LightJson
{
	public class JsonValue
	{
		public static readonly JsonValue Null = new JsonValue(JValue.CreateNull());

		internal readonly JToken token;

		internal JsonValue(JToken token)
		{
			this.token = token ?? JValue.CreateNull();
		}

		/// <summary>
		/// Strings stay strings: dates in them are not turned into dates.
		/// </summary>
		public static JsonValue Parse(string text)
		{
			using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
				return Wrap(JToken.ReadFrom(reader));
		}

		static JsonValue Wrap(JToken token)
		{
			if (token is JObject o)
				return new JsonObject(o);
			if (token is JArray a)
				return new JsonArray(a);
			return new JsonValue(token);
		}

		/// <summary>
		/// A missing key reads as Null. Setting works on an object only.
		/// </summary>
		public JsonValue this[string key]
		{
			get
			{
				if (!(token is JObject o))
					throw new InvalidOperationException("This value does not represent a JsonObject.");
				return Wrap(o[key]);
			}
			set
			{
				if (!(token is JObject o))
					throw new InvalidOperationException("This value does not represent a JsonObject.");
				o[key] = (value ?? Null).token;
			}
		}

		/// <summary>
		/// A number, a boolean (1 or 0) or a string holding a number; anything else is 0.
		/// </summary>
		public double AsNumber
		{
			get
			{
				switch (token.Type)
				{
					case JTokenType.Integer:
					case JTokenType.Float:
						return token.Value<double>();
					case JTokenType.Boolean:
						return token.Value<bool>() ? 1 : 0;
					case JTokenType.String:
						double number;
						return double.TryParse((string)token, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number) ? number : 0;
					default:
						return 0;
				}
			}
		}

		/// <summary>
		/// A string, or a number or boolean as its text; null for anything else.
		/// </summary>
		public string AsString
		{
			get
			{
				switch (token.Type)
				{
					case JTokenType.String:
						return (string)token;
					case JTokenType.Integer:
					case JTokenType.Float:
						return token.Value<double>().ToString(System.Globalization.CultureInfo.InvariantCulture);
					case JTokenType.Boolean:
						return token.Value<bool>() ? "true" : "false";
					default:
						return null;
				}
			}
		}

		public string ToString(bool formatted)
		{
			return token.ToString(formatted ? Formatting.Indented : Formatting.None);
		}

		public override string ToString()
		{
			return ToString(false);
		}

		public static bool operator ==(JsonValue a, JsonValue b)
		{
			return JToken.DeepEquals((a ?? Null).token, (b ?? Null).token);
		}

		public static bool operator !=(JsonValue a, JsonValue b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is JsonValue other && this == other;
		}

		public override int GetHashCode()
		{
			return JToken.EqualityComparer.GetHashCode(token);
		}

		public static implicit operator JsonValue(string value)
		{
			return value == null ? Null : new JsonValue(new JValue(value));
		}

		/// <summary>
		/// A whole number is written without a fraction, e.g. 5 rather than 5.0.
		/// </summary>
		public static implicit operator JsonValue(double? value)
		{
			if (value == null)
				return Null;
			double number = value.Value;
			return new JsonValue(number == Math.Floor(number) && Math.Abs(number) < 1e15 ? new JValue((long)number) : new JValue(number));
		}

		public static implicit operator JsonValue(bool? value)
		{
			return value == null ? Null : new JsonValue(new JValue(value.Value));
		}

		/// <summary>
		/// A date is written as a round-trip ("o") string, e.g. 2024-05-01T10:00:00.0000000Z.
		/// </summary>
		public static implicit operator JsonValue(DateTime? value)
		{
			return value == null ? Null : new JsonValue(new JValue(value.Value.ToString("o", System.Globalization.CultureInfo.InvariantCulture)));
		}
	}

	public class JsonObject : JsonValue
	{
		public JsonObject()
			: base(new JObject())
		{
		}

		internal JsonObject(JObject o)
			: base(o)
		{
		}

		/// <summary>
		/// Adds (or replaces) a key and returns this object, so calls can be chained.
		/// </summary>
		public JsonObject Add(string key, JsonValue value)
		{
			((JObject)token)[key] = (value ?? Null).token;
			return this;
		}
	}

	public class JsonArray : JsonValue
	{
		public JsonArray(params JsonValue[] values)
			: base(new JArray())
		{
			foreach (JsonValue value in values)
				((JArray)token).Add((value ?? Null).token);
		}

		internal JsonArray(JArray a)
			: base(a)
		{
		}
	}
}
