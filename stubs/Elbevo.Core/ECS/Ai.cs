// Stand-in for the maker's shared game core (Elbevo.Core): the buddy AI's state.
using System.Numerics;

namespace Elbevo.Core.ECS.Ai
{
    public enum BaseMoveStep
    {
        Idle
    }

    public enum BuildStep
    {
        None
    }

    public enum CombatState
    {
        None
    }

    /// <summary>What a buddy's AI remembers between ticks.</summary>
    public struct BuddyAi
    {
        public BaseMoveStep _baseStep;
        public BuildStep _buildStep;
        public int _targetBoxId;
        public Vector2 _look;
        public Vector2 _placementSpot;
        public Vector2 _targetNode;
        public float _buildStepTimer;
        public float _combatTimer;
        public bool _playerInAggroRange;
        public CombatState _combatState;
    }
}
