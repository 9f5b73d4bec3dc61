using System;
using System.Threading;

namespace CamWorker
{
    public delegate void MMTimerHandler();

    /// <summary>
    /// Таймер: вызовы Timer через заданный период в потоке пула
    /// </summary>
    public class MMTimer : IDisposable
    {
        public event MMTimerHandler Timer;

        private System.Threading.Timer timer;

        public MMTimer()
        {
            timer = new System.Threading.Timer(Tick);
        }

        /// <summary>
        /// Запуск: период в миллисекундах, periodic - повторять или один раз
        /// </summary>
        public void Start(uint ms, bool periodic)
        {
            timer.Change((int)ms, periodic ? (int)ms : System.Threading.Timeout.Infinite);
        }

        public void Stop()
        {
            timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        private void Tick(object state)
        {
            if (Timer != null)
                Timer();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
