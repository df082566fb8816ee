using System.Threading;

namespace Ralsario
{
    /// <summary>
    /// 进程检查: one client per name on this machine.
    /// </summary>
    public static class ProcessMessage
    {
        /// <summary>
        /// Held for the life of the process; the system frees the name when the process ends.
        /// </summary>
        private static Mutex instanceMutex;

        /// <summary>
        /// True when no other process holds the name; this process then holds it. False when
        /// another instance with that name runs.
        /// </summary>
        public static bool RunningInstance(string name)
        {
            bool createdNew;
            Mutex mutex = new Mutex(true, name, out createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }
            instanceMutex = mutex;
            return true;
        }
    }
}
