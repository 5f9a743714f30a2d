/*
 * COM-visible communication states whose DispIds equal their numeric values, 0 to 6, so late-bound
 * and .NET callers see the same number for each state.
 */
using System;
using System.Runtime.InteropServices;

namespace Torrozo.Semi.Application.SecsToHost
{
    [Guid("BDD06DCA-9B66-4588-B2C0-8327DB44ECF9")]
    [ComVisible(true)]
    public enum CommunicationState
    {
        [DispId(0)]
        Disabled = 0,
        [DispId(1)]
        Enabled = 1,
        [DispId(2)]
        EnabledNotCommunicating = 2,
        [DispId(3)]
        EnabledCommunicating = 3,
        [DispId(4)]
        WaitCRA = 4,
        [DispId(5)]
        WaitDelay = 5,
        [DispId(6)]
        WaitCRFromHost = 6
    }
}
