/*
 * Pid and name pair that GetProcessByName returns per matched process.
 */
namespace GaldaVik
{
    class ProcessInfo
    {
        public int Pid;
        public string name;
    }
}
