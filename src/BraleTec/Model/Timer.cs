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
        /// <summary>
        /// Nothing starts while there is no MainPage. Calling Start twice runs two loops, and each
        /// one fires OnTick.
        /// </summary>
        public void Start(int Intervall)
        {
            IsRunning = true;
            Application.Current?.MainPage?.Dispatcher.StartTimer(TimeSpan.FromMinutes(Intervall), () => { if (IsRunning) OnTimerTick(); return IsRunning; });
        }
        public void Stop()
        {
            // The loop ends at its next tick, so a Start before then keeps the old loop alive too.
            IsRunning = false;
        }

    }
}
