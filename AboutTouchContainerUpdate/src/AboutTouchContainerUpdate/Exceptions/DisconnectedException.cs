/*
 * Wraps a lower-level exception in one carrying the localized disconnected message, keeping the
 * original as InnerException.
 */
using AboutTouchContainerUpdate.ViewModel;
using System;

namespace AboutTouchContainerUpdate.Exceptions
{
    public class DisconnectedException : Exception
    {
        public DisconnectedException( Exception ex ) : base( MainWindowResource.Disconnected, ex )
        {
        }
    }
}
