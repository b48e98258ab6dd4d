using System.Threading;

namespace PRL0HA216V1.Threading
{
    /// <summary>
    /// Once enabled, ticks first after DueTime ms and then every Period ms, Count ticks at most
    /// (0: no limit). Each tick starts only after the one before it returned. Finished is raised
    /// once when the timer stops: after its last tick, or when Enabled is set to false.
    /// </summary>
    public class Timer
    {
        #region " Variables "

        private int DueTime;
        private int Period;
        private int Count;
        private bool enabled;
        #endregion

        #region " Events "
        public event EventHandler1 Tick;
        public event EventHandler1 Finished;
        #endregion

        #region " Properties "

        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                lock (this)
                {
                    if (this.enabled == value) return;
                    this.enabled = value;
                }

                if (value)
                {
                    // A thread of its own keeps the timer running when nothing else holds it.
                    new Thread(this.Run) { IsBackground = true }.Start();
                }
                else if (this.Finished != null)
                {
                    this.Finished(this);
                }
            }
        }
        #endregion

        #region " Constructors "

        public Timer(int DueTime, int Period, int Count)
        {
            this.DueTime = DueTime;
            this.Period = Period;
            this.Count = Count;
        }
        #endregion

        #region " Methods "

        private void Run()
        {
            Thread.Sleep(this.DueTime);

            for (int Ticks = 1; this.enabled; Ticks++)
            {
                if (this.Tick != null)
                {
                    this.Tick(this);
                }

                if (this.Count > 0 && Ticks >= this.Count)
                {
                    this.Enabled = false;
                }
                else
                {
                    Thread.Sleep(this.Period);
                }
            }
        }
        #endregion
    }
}
