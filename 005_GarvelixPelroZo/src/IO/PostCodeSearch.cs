using System.IO;
using System.Text.RegularExpressions;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// The UK postcode lookup. Its data is the optional uk.postcodes file in the documents folder,
	/// which the user downloads when a search that looks like a postcode finds nothing.
	/// </summary>
	internal class PostCodeSearch
	{
		/// <summary>
		/// A full postcode (outward code, optional space, inward code such as "SW1A 1AA") or an
		/// outward code alone ("SW1A", "M1").
		/// </summary>
		private static readonly Regex ukPostcode = new Regex(@"^[A-Z]{1,2}[0-9][0-9A-Z]?(\s*[0-9][A-Z]{2})?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		private string documentsPath;

		public PostCodeSearch(string documentsPath)
		{
			this.documentsPath = documentsPath;
		}

		public string UKPostcodeFile
		{
			get { return Path.Combine(documentsPath, "uk.postcodes"); }
		}

		public static bool IsUKPostcode(string text)
		{
			return text != null && ukPostcode.IsMatch(text.Trim());
		}
	}
}
