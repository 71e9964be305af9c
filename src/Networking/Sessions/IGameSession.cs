using System;
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Types;

namespace Elbevo.Networking.Sessions
{
    /// <summary>
    /// A match as the controller drives it: Begin builds the world, then each tick runs PreTick,
    /// DoStep and PostTick.
    /// </summary>
    public interface IGameSession
    {
        event Action<World, int> WorldInitialized;
        event Action Started;
        void Begin();
        void DoStep(World world, Intent input);
        void PreTick(int tick);
        void PostTick(int tick);
    }
}
