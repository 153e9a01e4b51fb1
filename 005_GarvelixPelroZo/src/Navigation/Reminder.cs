using Garvelix.PelroZo.Drawing;

#if !coupled
namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Encapsulates the behaviour of a reminder to display when no other reminder is already being displayed.
	/// </summary>
	internal abstract class Reminder
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="Reminder" /> class.
		/// </summary>
		protected Reminder()
		{
		}

		/// <summary>
		/// Returns the colour, header text, and detail text to use for displaying the reminder.
		/// </summary>
		public abstract void GetDisplayParameters(out SkyDemonWarningColors colors, out string headerText, out string detailText);

		/// <summary>
		/// Returns the text which should be spoken for the reminder.
		/// </summary>
		public abstract string GetSpeech();

		/// <summary>
		/// Special functionality called when the reminder is dismissed without being accepted. Typically this will include
		/// functionality making the reminder not recur periodically.
		/// </summary>
		protected internal virtual void OnDismissed()
		{
		}
	}
}
#endif
