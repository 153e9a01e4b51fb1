/*
 * Red warning for a route leg flown below its minimum safe altitude. Its action asks the user to
 * confirm and, only on yes, sets the leg's level to that altitude.
 */
namespace Garvelix.PelroZo.Planning
{
    using System;
    using Garvelix.Aviation;
    using Garvelix.Mapping;
    using Garvelix.PelroZo.Drawing;
    using Garvelix.PelroZo.Properties;

    internal class MsaWarning : PlanningWarning
    {
        private RhumbLineLeg leg;

        public MsaWarning(string text, RhumbLineLeg leg)
            : base(text, SkyDemonColorTable.RedWarningColors)
        {
            this.leg = leg;
            this.ActionType = WarningActionType.Fix;
        }

        public override void PerformAction(ApplicationEnvironment environment)
        {
            double altitude = this.leg.Msa;
            string message = string.Format(LanguageStrings.NoticeConfirmRaiseLegLevel, FormattingOptions.Default.FormatVerticalDistance(altitude));
            // Math.Round uses banker's rounding here, so an MSA of 1500.5 becomes 1500 and one of
            // 1501.5 becomes 1502.
            UserInterfaceServices.Instance.ShowYesNo(message, delegate { this.leg.SetNewLevel(VerticalPosition.Altitude((int)Math.Round(altitude))); });
        }
    }
}
