/*
 * Names the two contact provider kinds, numbered explicitly from one.
 */
using System.Data.Linq;
using System.Timers;
using log4net;

namespace ContactsSync
{
    /// <summary>
    /// No member is zero, so an unset value matches none.
    /// </summary>
    enum ProviderType
    {
        GmailProvider=1,
        ExhangeProvider=2
    }  
}
