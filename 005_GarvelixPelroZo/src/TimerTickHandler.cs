namespace Garvelix.PelroZo
{
    class TimerTickHandler
    {
        IndependentTimer timer;

        public TimerTickHandler(IndependentTimer timer)
        {
            this.timer = timer;
        }

        public void OnTimerTick()
        {
            // The tick is forwarded only while this handler is still the one registered on the
            // timer. Handlers that have been replaced do nothing.
            if (timer != null && timer.tickHandler == this)
            {
                timer.OnTimerTick();
            }
        }

    }
}
