/*
 * Declares one method for an entry that writes itself to a log and reports success.
 */
namespace OCFResultAdapter.Interfaces
{
    internal interface IEventEntry
    {
        bool WritetoLog();

    }
}
