/*
 * Writes one message to a log and reports success as a bool.
 */
namespace OCFResultAdapter.Interfaces
{
    public interface ILog
    {
        bool WriteLog(string message);
    }
}
