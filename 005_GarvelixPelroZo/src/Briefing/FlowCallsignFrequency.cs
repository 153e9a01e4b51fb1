using System;
using System.Linq;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Draws a Pilot's Log callsign frequency entry
    /// </summary>
    class FlowCallsignFrequency : FlowContentElement
    {
        /// <summary>
        /// Create a new FlowCallsignFrequency
        /// </summary>
        /// <param name="callsign">The station's callsign</param>
        /// <param name="formattedFrequency">The station's formatted frequency</param>
        public FlowCallsignFrequency(string callsign, string formattedFrequency)
        {
            Callsign = callsign;
            FormattedFrequency = formattedFrequency;
        }

        /// <summary>
        /// Measures the flow element.
        /// </summary>
        /// <param name="context">The drawing context.</param>
        /// <param name="baseFont">The base font to use.</param>
        /// <param name="availableWidth">The available width in pixels</param>
        /// <returns>
        /// The desired size of element in pixels
        /// </returns>
        public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
        {
            int gap = Em(context, baseFont, GapEm);
            using (Font frequencyFont = CreateFont(baseFont, false, 1.1f))
            {
                Size frequency = context.MeasureText(FormattedFrequency, frequencyFont, availableWidth);
                // The frequency is measured first and its width reserved, so under pressure the
                // callsign is what gets squeezed.
                availableWidth -= frequency.Width + gap;

                Size callsign = context.MeasureText(Callsign, baseFont, availableWidth);

                return new Size(callsign.Width + gap + frequency.Width, Math.Max(callsign.Height, frequency.Height));
            }
        }

        public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
        {
            int gap = Em(context, baseFont, GapEm);
            using (Font frequencyFont = CreateFont(baseFont, false, 1.1f))
            {
                Size frequency = context.MeasureText(FormattedFrequency, frequencyFont, bounds.Width);
                context.DrawText(FormattedFrequency, frequencyFont,
                    new Rectangle(bounds.Right - frequency.Width, bounds.Y + bounds.Height / 2 - frequency.Height / 2, frequency.Width, frequency.Height), 
                    TextHAlign.Right, TextVAlign.Middle, true, Color.Black);

                // From here on bounds describes only the space left of the frequency.
                bounds.Width -= frequency.Width;

                Size callsign = context.MeasureText(Callsign, baseFont, bounds.Width - gap);
                context.DrawText(Callsign, baseFont,
                    new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - callsign.Height / 2, callsign.Width, callsign.Height),
                    TextHAlign.Left, TextVAlign.Middle, true, Color.Black);
                bounds.X += callsign.Width;
                bounds.Width -= callsign.Width;

                // Half a gap is trimmed from each side so the dotted leader stands off from both
                // the callsign and the frequency.
                bounds.Inflate(-gap / 2, 0);
                // The leader line is drawn only when at least one gap width is still free after
                // the callsign.
                if (bounds.Width >= gap)
                {
                    SkyDemonPen pen = new SkyDemonPen(Color.FromArgb(0xcc, 0xcc, 0xcc), ScaledRendering.MM(0.5f)) { DashStyle = SkyDemonDashStyle.Dot, RoundEnds = true };
                    context.DrawLine(pen, new PointF(bounds.X, bounds.Y + bounds.Height / 2), new PointF(bounds.Right, bounds.Y + bounds.Height / 2));
                }
            }
        }

        /// <summary>
        /// Callsign of the station
        /// </summary>
        public string Callsign { get; private set; }

        /// <summary>
        /// Frequency of the station
        /// </summary>
        public string FormattedFrequency { get; private set; }

        /// <summary>
        /// Gap
        /// </summary>
        public float GapEm { get; set; } = 0.5f;
    }
}
