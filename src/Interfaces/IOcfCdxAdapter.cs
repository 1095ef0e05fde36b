/*
 * Contract implemented by HpACAdapter and HpNCAdapter that turns one IISReport into a list of
 * events.
 */
using System.Collections.Generic;

namespace OCFResultAdapter.Interfaces
{
    public interface IOcfCdxAdapter
    {
        IList<WinEvent135> ConverttoWinEvent(IISReport report);

    }
}
