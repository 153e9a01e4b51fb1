/*
 * Saves the timer list as Timer elements with Text, Interval and DisplayType attributes. Loading
 * clears the service and re-adds each element. Intervals use the invariant culture so files read
 * the same in every locale. Any DisplayType other than "Alert" loads as Warning.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Garvelix.PelroZo.Navigation
{
	public class TimerServiceOptions : CustomSerializedOptions
	{
		internal override void Serialize(ApplicationEnvironment environment, XmlTextWriter writer)
		{
			foreach (ScheduledTimer timer in environment.InFlightServices.TimerService.Timers)
			{
				writer.WriteStartElement("Timer");
				writer.WriteAttributeString("Text", timer.Text);
				writer.WriteAttributeString("Interval", timer.Duration.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("DisplayType", timer.DisplayType == ScheduledTimerDisplayType.Alert ? "Alert" : "Warning");
				writer.WriteEndElement();
			}
		}

		internal override void Deserialize(ApplicationEnvironment environment, XmlNode node)
		{
			// Clearing first makes a load replace the current timers rather than add to them.
			environment.InFlightServices.TimerService.ClearTimers();
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child.Name == "Timer")
				{
					string text = child.Attributes["Text"].Value;
					int duration = Int32.Parse(child.Attributes["Interval"].Value, CultureInfo.InvariantCulture);
					ScheduledTimerDisplayType displayType = (child.Attributes["DisplayType"].Value == "Alert"
						? ScheduledTimerDisplayType.Alert
						: ScheduledTimerDisplayType.Warning);

					// AddTimer zeroes each counter and raises TimersChanged once per timer.
					environment.InFlightServices.TimerService.AddTimer(new ScheduledTimer(text, duration, displayType));
				}
			}
		}
	}
}
