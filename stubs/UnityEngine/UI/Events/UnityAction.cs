// Stand-in for UnityEngine.Events.UnityAction: the callback types that UI events call.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);
}
