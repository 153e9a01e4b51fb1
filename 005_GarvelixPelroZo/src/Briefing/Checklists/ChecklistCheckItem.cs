namespace Garvelix.PelroZo.Checklists
{
	/// <summary>
	/// A challenge and its response, for example "Fuel" and "Checked", which the pilot ticks off.
	/// </summary>
	public class ChecklistCheckItem : ChecklistItemBase
	{
		public ChecklistCheckItem(string challenge, string response)
		{
			this.Challenge = challenge;
			this.Response = response;
		}

		public string Challenge { get; set; }

		public string Response { get; set; }

		public bool Checked { get; set; }

		public override void Reset()
		{
			this.Checked = false;
		}

		public override ChecklistItemBase Clone()
		{
			return new ChecklistCheckItem(this.Challenge, this.Response);
		}

		public override bool CompareTo(ChecklistItemBase other)
		{
			ChecklistCheckItem check = other as ChecklistCheckItem;
			return check != null && check.Challenge == this.Challenge && check.Response == this.Response;
		}
	}
}
