/*
 * Base for hardware readers. A derived class supplies the two reads, Start fills SystemData once
 * with both, and OpenRefresh then replaces the run data on a timer. Each replacement happens under
 * a lock on SystemData.
 */
using System.Threading;

namespace HardwareHelp
{
    /// <summary>
    /// 硬件读取基类：Start 读取静态数据，OpenRefresh 定时刷新运行数据
    /// </summary>
    public abstract class Hardware
    {
        public HardwareDataInfo SystemData { get; } = new HardwareDataInfo();
        private Timer timer;

        public virtual bool Start()
        {
            try
            {
                lock (SystemData)
                {
                    SystemData.SetSystemData(ReadSystemData());
                    SystemData.SetSystemRunData(ReadSystemRunData());
                }
                return true;
            }
            catch
            {
                // An exception from either read makes Start return false.
                return false;
            }
        }

        public virtual void Stop()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        //定时刷新运行数据
        public void OpenRefresh(int ms)
        {
            // Stopping first leaves at most one timer running. The first refresh comes after ms
            // milliseconds, not at once.
            Stop();
            timer = new Timer(Refresh, null, ms, ms);
        }

        private void Refresh(object state)
        {
            try
            {
                // The read runs outside the lock, which is held only for the swap; a read that
                // throws keeps the previous run data.
                var items = ReadSystemRunData();
                lock (SystemData)
                {
                    SystemData.SetSystemRunData(items);
                }
            }
            catch
            {
            }
        }

        protected abstract System.Collections.Generic.List<HardwareDataInfo.DataItem> ReadSystemData();
        protected abstract System.Collections.Generic.List<HardwareDataInfo.DataItem> ReadSystemRunData();
    }
}
