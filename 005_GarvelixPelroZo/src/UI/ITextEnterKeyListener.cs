using Android.Views;
using Android.Widget;

namespace Garvelix.PelroZo.UI;

/// <summary>
/// Lets an editor react to Enter or Next in a text field.
/// </summary>
public interface ITextEnterKeyListener
	{
		/// <summary>
		/// Called when the ENTER key is pressed in an editable text control
		/// </summary>
		/// <returns><c>true</c> if the event was handled.</returns>
		/// <param name="movingNext"><c>true</c> If the Next key was pressed.</param>
		bool NotifyEnterKeyPressed(bool movingNext);
	}
