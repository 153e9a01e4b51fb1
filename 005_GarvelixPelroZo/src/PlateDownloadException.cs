/*
 * Exception whose message is the localized notice that a plate was not found.
 */
using System;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo
{
	internal class PlateDownloadException : Exception
	{
		public PlateDownloadException()
			: base(LanguageStrings.NoticePlateNotFound)
		{
		}
	}
}
