// Part of the stand-in for the Android platform (Mono.Android): the Android.Text input types, text-change
// arguments and input filters that text fields use.
using System;
using Java.Lang;

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		ClassText = 1,
		ClassNumber = 2,
		ClassPhone = 3,
		ClassDatetime = 4,
		TextFlagCapCharacters = 4096,
		TextFlagCapWords = 8192,
		TextFlagCapSentences = 16384,
		TextFlagMultiLine = 131072,
		TextFlagNoSuggestions = 524288,
		TextVariationEmailAddress = 32,
		TextVariationPassword = 128,
		NumberFlagSigned = 4096,
		NumberFlagDecimal = 8192,
		DatetimeVariationTime = 32,
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(ICharSequence text, int start, int beforeCount, int afterCount)
		{
			Text = text;
			Start = start;
			BeforeCount = beforeCount;
			AfterCount = afterCount;
		}

		public ICharSequence Text { get; private set; }
		public int Start { get; private set; }
		public int BeforeCount { get; private set; }
		public int AfterCount { get; private set; }
	}

	public interface IInputFilter
	{
		/// <summary>Returns what to put in place of source[start..end) at dest[dstart..dend), or null to keep it.</summary>
		string Filter(string source, int start, int end, string dest, int dstart, int dend);
	}

	public class InputFilterAllCaps : Java.Lang.Object, IInputFilter
	{
		public string Filter(string source, int start, int end, string dest, int dstart, int dend)
		{
			string part = source.Substring(start, end - start);
			string upper = part.ToUpperInvariant();
			return upper == part ? null : upper;
		}
	}

	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		readonly int max;

		public InputFilterLengthFilter(int max)
		{
			this.max = max;
		}

		public string Filter(string source, int start, int end, string dest, int dstart, int dend)
		{
			int keep = max - (dest.Length - (dend - dstart));
			if (keep <= 0)
				return "";
			if (keep >= end - start)
				return null;
			return source.Substring(start, keep);
		}
	}

	/// <summary>A string as a Java CharSequence.</summary>
	sealed class CharSequence : Java.Lang.Object, ICharSequence
	{
		readonly string text;

		internal CharSequence(string text)
		{
			this.text = text ?? "";
		}

		public override string ToString()
		{
			return text;
		}
	}
}
