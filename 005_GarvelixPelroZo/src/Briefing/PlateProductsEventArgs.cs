using System;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Event arguments passed back to an event handler when a list of plate products download is completed,
	/// plus any error message.
	/// </summary>
	class PlateProductsEventArgs : EventArgs
	{
		/// <summary>
		/// Exactly one of products and exception is set, depending on the constructor used; the
		/// other stays null, so handlers should check Exception before reading Products.
		/// </summary>
		List<PlateProduct> products;
		Exception exception;

		/// <summary>
		/// Initializes a new instance of the event argument class.
		/// </summary>
		public PlateProductsEventArgs(List<PlateProduct> products)
		{
			this.products = products;
		}

		/// <summary>
		/// Initializes a new instance of the event argument class.
		/// (Use this constructor when an exception has been encountered.)
		/// </summary>
		public PlateProductsEventArgs(Exception exception)
		{
			this.exception = exception;
		}


		/// <summary>
		/// list of plate products
		/// </summary>
		public List<PlateProduct> Products
		{
			get { return this.products; }
		}

		/// <summary>
		/// Exception, if any
		/// </summary>
		public Exception Exception
		{
			// Null when the download succeeded; non-null means Products is null.
			get { return this.exception; }
		}
	}
}
