/*
 * Carries one received text line, with its line ending removed, to IncomingSentence subscribers.
 */
using System;

namespace Garvelix.PelroZo.IO.PowerFlarm
{
	internal class IncomingSentenceEventArgs : EventArgs
	{
		private String sentence;

		public IncomingSentenceEventArgs(String sentence)
		{
			this.sentence = sentence;
		}

		public String Sentence
		{
			get { return sentence; }
		}
	}
}
