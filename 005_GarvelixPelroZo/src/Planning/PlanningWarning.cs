/*
 * Base warning shown to the planner: fixed text, a colour set that picks its panel style, and an
 * optional action offered through a button. PerformAction by default only raises Click, which is
 * where handlers such as those of the provision service attach. Subclasses override PerformAction
 * to act directly. IsTheSameAs lets PlanningWarningService decide whether a freshly built list
 * differs from the one already shown, and AddHtml writes the warning as a panel.
 */
namespace Garvelix.PelroZo.Planning
{
    using System;
    using System.Drawing;
    using System.Text;
    using Garvelix.PelroZo.Briefing;
    using Garvelix.PelroZo.Drawing;

    internal class PlanningWarning
    {
        private string text;
        private SimpleWarningColors colors;
        private WarningActionType actionType;
        private Guid identifier;

        public event EventHandler Click;

        public PlanningWarning(string text)
        {
            this.text = text;
            // Red is the default colour; the two-argument constructor overwrites it after this one
            // has run.
            this.colors = SkyDemonColorTable.RedWarningColors;
        }

        public PlanningWarning(string text, SimpleWarningColors colors)
            : this(text)
        {
            this.colors = colors;
        }

        /// <summary>
        /// A warning made for one showing; the identifier marks it as its own.
        /// </summary>
        public PlanningWarning(Guid identifier, string text, SimpleWarningColors colors)
            : this(text, colors)
        {
            this.identifier = identifier;
        }

        /// <summary>
        /// Only text, action type and colours are compared. Data, SmallText and the identifier play
        /// no part, so warnings that differ only there count as the same.
        /// </summary>
        public virtual bool IsTheSameAs(PlanningWarning warning)
        {
            return this.Text == warning.Text && this.ActionType == warning.ActionType && this.Colors == warning.Colors;
        }

        /// <summary>
        /// With no Click handler attached, the action does nothing.
        /// </summary>
        public virtual void PerformAction(ApplicationEnvironment environment)
        {
            if (this.Click != null)
            {
                this.Click(this, EventArgs.Empty);
            }
        }

        public virtual WarningActionType ActionType
        {
            get { return this.actionType; }
            set { this.actionType = value; }
        }

        public string Text
        {
            get { return this.text; }
        }

        /// <summary>
        /// What the warning is about, when it is about one object; null otherwise.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Shows the warning's text in the small reading font.
        /// </summary>
        public bool SmallText { get; set; }

        public virtual SimpleWarningColors Colors
        {
            get { return this.colors; }
        }

        protected internal virtual void OnClick(EventArgs e)
        {
            if (this.Click != null)
            {
                this.Click(this, e);
            }
        }

        public virtual void AddHtml(StringBuilder html, ApplicationEnvironment environment, string linkHref)
        {
            html.Append("<div class=\"panel ");

            // Colour sets are matched with ==, so only the exact red and yellow sets get the
            // serious and warning styles; any other set, such as blue, falls to the info panel.
            if (this.Colors == SkyDemonColorTable.RedWarningColors)
            {
                html.Append("seriouswarningpanel ");
            }
            else if (this.Colors == SkyDemonColorTable.YellowWarningColors)
            {
                html.Append("warningpanel ");
            }
            else
            {
                html.Append("infopanel ");
            }

            html.Append("\">");
            html.Append("<div>" + HtmlOutput.HtmlEncode(this.Text) + "</div>");

            // The button appears only when an action type is set. The wrench icon goes with the
            // Fix action type and the binoculars with every other type except None.
            if (this.ActionType != WarningActionType.None)
            {
                html.Append("<a class='shadowbutton spanner' href=\"" + linkHref + "\">");
                Image image = this.ActionType == WarningActionType.Fix ? PelroZoGraphicResources.WrenchIcon : PelroZoGraphicResources.BinocularsIcon;
                html.Append("<img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(image) + "\" style=\"width: 1.2em\" />");
                html.Append("</a>");
            }

            html.AppendLine("</div>");
        }
    }
}
