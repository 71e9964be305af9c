// Stand-in for UnityEngine.Events (Unity is not here): UnityAction delegates and UnityEvents with
// runtime listeners only.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Fields of types derived from this that are left null are created when a component is added.
    /// </summary>
    public abstract class UnityEventBase
    {
    }

    /// <summary>
    /// Invoke calls the listeners in the order they were added; an exception reaches the caller.
    /// </summary>
    public class UnityEvent : UnityEventBase
    {
        private UnityAction _calls;

        public void AddListener(UnityAction call) => _calls += call;
        public void RemoveListener(UnityAction call) => _calls -= call;
        public void Invoke() => _calls?.Invoke();
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private UnityAction<T0> _calls;

        public void AddListener(UnityAction<T0> call) => _calls += call;
        public void RemoveListener(UnityAction<T0> call) => _calls -= call;
        public void Invoke(T0 arg0) => _calls?.Invoke(arg0);
    }
}
