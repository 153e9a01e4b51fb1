using System.IO;
using System.Text;
using System.Web;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// A view that shows the PDF documents the user put in one folder of the documents folder.
	/// The user can filter it using the search, open a document and delete it.
	/// </summary>
	class DirectoryScreen : PlateListScreenBase2
	{
		private string directory;

		public DirectoryScreen(ApplicationEnvironment environment, string directory) : base(environment)
		{
			this.directory = directory;
			this.Title = Path.GetFileName(directory);
		}

		/// <summary>
		/// Each document is named by its path under the documents folder, which the base screen's
		/// showUserDocument and deleteUserDocument commands join back onto that folder.
		/// </summary>
		protected override HtmlParts GenerateHtml()
		{
			StringBuilder contents = new StringBuilder();
			string relativeFolder = Path.GetFileName(directory);

			foreach (string file in Directory.GetFiles(directory, "*.pdf"))
			{
				string name = Path.GetFileNameWithoutExtension(file);
				if (!FileMatchesSearchCriteria(name))
					continue;

				string path = HttpUtility.UrlEncode(Path.Combine(relativeFolder, Path.GetFileName(file)));
				contents.AppendLine(@"<a class=""button allowdelete"" href=""ios:showUserDocument(" + path + @")"" data-deleteurl=""ios:deleteUserDocument(" + path + @")"">");
				contents.AppendLine(HtmlOutput.HtmlEncode(name));
				contents.AppendLine(@"</a>");
			}

			if (contents.Length == 0)
				return HtmlParts.GenerateEmpty("No documents were found.");

			HtmlParts htmlParts = new HtmlParts("PelroZo Documents", PlateHtmlOutput.PlatesCss2 + PlateHtmlOutput.DeleteJavascript, @"<div class=""verticalbuttonstrip"">" + contents.ToString() + "</div>");
			htmlParts.EmbeddedStylesheets = new string[] { "general.css", "buttons.css" };
			return htmlParts;
		}
	}
}
