/*
 * Sets which horizontal swipe a NotamView accepts; None disables swiping.
 */
namespace Garvelix.PelroZo.Briefing
{
	internal enum NotamSwipeMode
	{
		None,
		AllowSwipeRight,
		AllowSwipeLeft,
		ResistSwipeRight,
	}
}
