// Part of the stand-in for the Android platform (Mono.Android): java.util.UUID, as far as the app uses it.
using System;

namespace Java.Util
{
	public sealed class UUID : Java.Lang.Object
	{
		readonly Guid value;

		UUID(Guid value)
		{
			this.value = value;
		}

		/// <summary>Parses the standard 8-4-4-4-12 hex form; ToString gives it back in lower case.</summary>
		public static UUID FromString(string name)
		{
			return new UUID(Guid.ParseExact(name, "D"));
		}

		public override string ToString()
		{
			return value.ToString("D");
		}
	}
}
