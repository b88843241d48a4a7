// Stand-in for the EWS Managed API's autodiscover: a mailbox that the server folder's users.csv
// holds is served by the EWS endpoint on this machine.
using System;
using Microsoft.Exchange.WebServices.Data;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public static class EwsUrlLookup
    {
        public static Uri Find(string emailAddress)
        {
            if (Server.FindMailbox(emailAddress) == null)
            {
                throw new AutodiscoverLocalException("The Autodiscover service couldn't be located.");
            }
            return new Uri("https://localhost/EWS/Exchange.asmx");
        }
    }

    public class AutodiscoverLocalException : Exception
    {
        public AutodiscoverLocalException(string message) : base(message) { }
    }
}
