/*
 * Callback contract that receives device status information as an untyped object.
 */
using System;

namespace Lorrator.Library.Interfaces.Messages.Status
{
    public interface IStatusListener
    {
        void Device(Object info);
    }
}
