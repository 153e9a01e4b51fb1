/*
 * Holds a cancel flag that one thread sets and another polls through Cancelled.
 */
namespace Garvelix.Aviation.Managers
{
    public class CancellationToken
    {
        private volatile bool cancelled;

        public CancellationToken()
        {
        }

        public bool Cancelled => cancelled;
        public void Cancel()
        {
            cancelled = true;
        }
    }
}
