using System.Windows.Forms;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// The text box that the program's typed-input fields are built on.
	/// </summary>
	internal class InputTextBox : TextBox
	{
	}
}
