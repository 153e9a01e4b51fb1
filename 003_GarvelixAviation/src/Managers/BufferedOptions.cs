/*
 * Batches change notifications. Between nested BeginChanges and EndChanges calls,
 * NotifyPropertyChanged only counts changes, and the outermost EndChanges raises OptionsChanged
 * once if anything changed. Outside a batch, each change raises it at once.
 */
using System;

namespace Garvelix.Aviation.Managers
{
	public abstract class BufferedOptions
	{
		public event EventHandler OptionsChanged;

		protected BufferedOptions()
		{
		}

		int changeLevel;
		int changeCount;

		public void BeginChanges()
		{
			if (changeLevel == 0)
				changeCount = 0;

			changeLevel++;
		}

		public void EndChanges()
		{
			// Calling EndChanges more times than BeginChanges throws InvalidOperationException.
			changeLevel--;
			if (changeLevel < 0)
				throw new InvalidOperationException();

			if (changeLevel == 0)
			{
				if (changeCount > 0)
					OnOptionsChanged(EventArgs.Empty);

				changeCount = 0;
			}
		}

		protected virtual void OnOptionsChanged(EventArgs e)
		{
			if (OptionsChanged != null)
				OptionsChanged(this, e);
		}

		protected void NotifyPropertyChanged()
		{
			if (changeLevel == 0)
				OnOptionsChanged(EventArgs.Empty);
			else
				changeCount++;
		}
	}
}
