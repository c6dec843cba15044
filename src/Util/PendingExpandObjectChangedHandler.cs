/*
 * Callback receiving the ManagedObject that becomes the new pending expand object.
 */
using VirtualInfrastructure;

namespace VpxClientCommon.Util
{
    public delegate void PendingExpandObjectChangedHandler(ManagedObject newPendingExpandObject);
}
