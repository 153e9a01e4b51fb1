/*
 * Exception with a fixed message asking the user to retry the internet connection later.
 */
using System;
namespace Garvelix.PelroZo
{
	internal class GenericInternetAccessException : Exception
	{
		public GenericInternetAccessException()
			: base("There is a problem connecting to the internet at the moment. Try again in a few minutes.")
		{
		}
	}
}
