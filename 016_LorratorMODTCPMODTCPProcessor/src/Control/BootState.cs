/*
 * Entry state: connects immediately on entry and moves to FirstReadState once the connection
 * succeeds.
 */
using System;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    internal class BootState : BaseState
    {
        protected override void Configure(DateTime now)
        {
            Connect(0);
        }

        protected override IStateProcessing HasConnected()
        {
            return new FirstReadState();
        }
    }
}
