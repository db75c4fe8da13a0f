using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using System;

namespace BraleTec.Model
{
    /// <summary>
    /// Repeating timer driven by the MainPage dispatcher, with an interval in minutes.
    /// </summary>
    public class Timer
    {
        public event EventHandler OnTick;

        protected virtual void OnTimerTick()
        {
            OnTick?.Invoke(this, new EventArgs());
        }
        public bool IsRunning { get; private set; }
        private object _loop;
        /// <summary>
        /// Nothing starts while there is no MainPage. Only the loop of the latest Start fires
        /// OnTick; an older one ends at its next tick.
        /// </summary>
        public void Start(int Intervall)
        {
            IsRunning = true;
            object loop = _loop = new object();
            Application.Current?.MainPage?.Dispatcher.StartTimer(TimeSpan.FromMinutes(Intervall), () => { bool run = IsRunning && loop == _loop; if (run) OnTimerTick(); return run; });
        }
        public void Stop()
        {
            // The loop ends at its next tick; a Start before then starts a new loop that the old
            // one leaves alone.
            IsRunning = false;
        }

    }
}
