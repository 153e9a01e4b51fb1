/*
 * Carries a cancellation flag that any holder can read and code within the assembly can set.
 */
namespace Garvelix.PelroZo.Mapping
{
    internal class MapRenderCancellationToken
    {
        private bool cancelled;

        public MapRenderCancellationToken()
        {
        }

        public bool Cancelled
        {
            get => cancelled;
            // The flag does not latch, so it can be set back to false.
            internal set => cancelled = value;
        }
    }
}
