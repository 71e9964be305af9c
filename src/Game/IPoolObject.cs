namespace Elbevo.Game
{
    /// <summary>
    /// A pooled view of one entity: Init on allocation, SetState each apply, Reset on release.
    /// </summary>
    public interface IPoolObject<T>
    {
        void Init(T state);
        void SetState(T state);
        void Reset();
    }
}
