namespace Garvelix.Aviation
{
    /// <summary>
    /// Class allowing an UI element to cancel a calculation in progress.
    /// </summary>
    public class PenetrationCalculationCancellationToken
    {
        /// <summary>
        /// The flag is a plain field; a calculation sees cancellation only when it reads this
        /// property.
        /// </summary>
        private bool cancelled = false;
        public PenetrationCalculationCancellationToken()
        {
        }

        /// <summary>
        /// Gets / sets if the calculation has been cancelled or not.
        /// </summary>
        public bool Cancelled
        {
            get { return cancelled; }
            set { cancelled = value; }
        }
    }
}
