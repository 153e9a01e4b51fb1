// Local replacement for the program's server: fuel prices (fuel.aspx), kept in fuel/prices.txt of the
// data folder, one price a line: "<position> <fuel type> <currency> <price a litre> <yyyy-MM-dd>", the
// position as the program sends it (EarthPosition.ConvertToLong), fuel type and currency as their
// numbers in the program. A reported price is added to the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Garvelix.PelroZo.Server
{
	static class Fuel
	{
		/// <summary>
		/// The currencies by their number in the program (CurrencyType), and those it keeps in
		/// whole units rather than hundredths (CurrencyInformation).
		/// </summary>
		static readonly string[] Currencies = { "GBP", "USD", "AUD", "CAD", "EUR", "ZAR", "CHF", "NZD", "ISK", "NOK", "HUF", "", "CZK", "DKK", "SEK", "PLN", "BAM", "RON", "KES", "RSD" };
		static readonly string[] WholeUnits = { "HUF", "KES", "RSD" };

		static readonly object sync = new object();

		static readonly DateTime DateDatum = new DateTime(2013, 8, 1, 0, 0, 0, DateTimeKind.Utc);

		class Price
		{
			public long Position;
			public byte FuelType, Currency;
			public decimal Value;
			public DateTime Recorded;
		}

		/// <summary>
		/// fuel.aspx?action=getdata[&amp;position=]: the prices (of one airfield) in the layout
		/// FuelPriceManager reads; action=report&amp;position&amp;fueltype&amp;currency&amp;countrycode&amp;price
		/// adds a price; action=history&amp;position&amp;fueltype: a page of that airfield's prices of the fuel.
		/// </summary>
		public static void Handle(Request request)
		{
			string position = request.Query["position"];
			switch (request.Query["action"])
			{
				case "getdata":
					request.Reply(Serialize(Read().Where(p => position == null || p.Position.ToString(CultureInfo.InvariantCulture) == position).ToList()), "application/octet-stream");
					break;
				case "report":
					Report(request);
					break;
				case "history":
					StringBuilder rows = new StringBuilder("<table><tr><th>Date</th><th>Price a litre</th></tr>");
					foreach (Price price in Read().Where(p => p.Position.ToString(CultureInfo.InvariantCulture) == position
						&& p.FuelType.ToString(CultureInfo.InvariantCulture) == request.Query["fueltype"]).OrderByDescending(p => p.Recorded))
						rows.Append("<tr><td>" + price.Recorded.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "</td><td>"
							+ price.Value.ToString("0.00", CultureInfo.InvariantCulture) + " " + Pages.HtmlEncode(Currencies[price.Currency]) + "</td></tr>");
					// The program puts the airfield's name in place of (AirfieldName$).
					Pages.Page(request, "(AirfieldName$)", rows.Append("</table>").ToString());
					break;
				default:
					request.Reply("Unknown fuel request", "text/plain", 404);
					break;
			}
		}

		static void Report(Request request)
		{
			long position;
			byte fuelType, currency;
			decimal value;
			if (!long.TryParse(request.Query["position"], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out position)
				|| !byte.TryParse(request.Query["fueltype"], NumberStyles.None, CultureInfo.InvariantCulture, out fuelType)
				|| !byte.TryParse(request.Query["currency"], NumberStyles.None, CultureInfo.InvariantCulture, out currency) || currency >= Currencies.Length
				|| !decimal.TryParse(request.Query["price"], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value))
			{
				// The program shows this header's text as the error.
				request.Response.Headers["X-PelroZo-Error"] = "The fuel price report could not be read.";
				request.Reply(string.Empty);
				return;
			}
			string file = Program.Data("fuel", "prices.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			lock (sync)
				File.AppendAllText(file, string.Join(" ", position.ToString(CultureInfo.InvariantCulture), fuelType.ToString(CultureInfo.InvariantCulture),
					currency.ToString(CultureInfo.InvariantCulture), value.ToString(CultureInfo.InvariantCulture), DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)) + "\n");
			request.Reply(string.Empty);
		}

		static List<Price> Read()
		{
			List<Price> prices = new List<Price>();
			string file = Program.Data("fuel", "prices.txt");
			if (!File.Exists(file))
				return prices;
			foreach (string line in File.ReadAllLines(file))
			{
				string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length != 5)
					continue;
				prices.Add(new Price
				{
					Position = long.Parse(parts[0], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture),
					FuelType = byte.Parse(parts[1], CultureInfo.InvariantCulture),
					Currency = byte.Parse(parts[2], CultureInfo.InvariantCulture),
					Value = decimal.Parse(parts[3], CultureInfo.InvariantCulture),
					Recorded = DateTime.ParseExact(parts[4], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal),
				});
			}
			return prices;
		}

		/// <summary>
		/// FuelPriceManager's layout: a header, then column by column the positions (latitude,
		/// longitude), fuel types, prices (hundredths or whole units), currencies and days since 1 Aug 2013.
		/// </summary>
		static byte[] Serialize(List<Price> prices)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				writer.Write(0x3621E6ED);
				writer.Write(DateTime.UtcNow.ToFileTimeUtc());
				writer.Write(prices.Count);
				foreach (Price price in prices)
				{
					writer.Write((float)((int)(price.Position >> 32) / 10000000d));
					writer.Write((float)((int)(price.Position & 0xFFFFFFFFL) / 10000000d));
				}
				foreach (Price price in prices)
					writer.Write(price.FuelType);
				foreach (Price price in prices)
					writer.Write((ushort)Math.Round(price.Value * (WholeUnits.Contains(Currencies[price.Currency]) ? 1 : 100)));
				foreach (Price price in prices)
					writer.Write(price.Currency);
				foreach (Price price in prices)
					writer.Write((ushort)(price.Recorded - DateDatum).TotalDays);
				writer.Flush();
				return stream.ToArray();
			}
		}
	}
}
