namespace Elbevo.Game
{
    /// <summary>
    /// A pooled view of one event: Init on allocation, Reset on release.
    /// </summary>
    public interface IEventObject<T>
    {
        void Init(T evt);
        void Reset();
    }
}
