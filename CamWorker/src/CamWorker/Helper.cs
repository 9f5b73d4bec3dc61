using Microsoft.VisualBasic.Devices;

namespace CamWorker
{
    public static class Helper
    {
        /// <summary>
        /// Объём физической памяти в байтах, не больше uint.MaxValue; 0, если его не узнать
        /// </summary>
        public static uint GetPhysicalMemorySize()
        {
            try
            {
                ulong m = new ComputerInfo().TotalPhysicalMemory;
                return m > uint.MaxValue ? uint.MaxValue : (uint)m;
            }
            catch
            {
                return 0;
            }
        }
    }
}
