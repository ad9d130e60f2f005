using System;

namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// Receives the events of the enum types it is registered for with EventSystem.
    /// </summary>
    public interface IEventObserver
    {
        void HandleEvent(IComparable gameEvent, object data);
    }
}
