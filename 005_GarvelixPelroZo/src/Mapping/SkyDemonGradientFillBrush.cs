using Android.Graphics;
using Garvelix.PelroZo.Drawing;
using System;
using System.Drawing;
using Color = System.Drawing.Color;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Created from a SkyDemonBrush.
    /// </summary>
    class SkyDemonGradientFillBrush : SkyDemonBrush
    {
        /// <summary>
        /// Fade distance is in nautical miles, as the name says; the values are only stored here.
        /// </summary>
        public SkyDemonGradientFillBrush(Color outsideColor, Color insideColor, double fadeLimitDistanceNm)
        {
            this.OutsideColor = outsideColor;
            this.InsideColor = insideColor;
            this.FadeLimitDistanceNm = fadeLimitDistanceNm;
        }

        #region ISkyDemonBrushProperties

        #region Properties

        public Color OutsideColor { get; set; }

        public Color InsideColor { get; set; }

        public double FadeLimitDistanceNm { get; set; }

        #endregion

        /// <summary>
        /// This brush cannot be turned into a plain brush; any caller that asks it to throws
        /// NotSupportedException.
        /// </summary>
        public override Brush CreateSdb()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Opacity changes are ignored by this brush.
        /// </summary>
        public override void MultiplyOpacity(float opacity)
        {
            
        }

        #endregion

    }
}
