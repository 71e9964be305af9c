// Stand-in for the maker's shared game core (Elbevo.Core): the fixed-step tick loop.
using System;

namespace Elbevo.Core.Simulation
{
    /// <summary>
    /// Runs fixed steps from frame time: per step OnTick(tick, dt) then PostTick(tick, dt), after
    /// which CurrentTick (the next tick to run) is tick + 1.
    /// </summary>
    public class TickDriver
    {
        /// <summary>How many ticks off the target DriftTick catches up or waits at once.</summary>
        private const int JumpThreshold = 8;
        /// <summary>Ticks kept ahead of the server beyond one round trip.</summary>
        private const int Margin = 2;

        private readonly float _stepTime;
        private float _stepScale = 1f;
        private float _accumulator;
        private bool _running;

        public event Action<int, float> OnTick;
        public event Action<int, float> PostTick;

        public int CurrentTick { get; private set; }

        public TickDriver(int tickRate)
        {
            _stepTime = 1f / tickRate;
        }

        public void SetRunning(bool running)
        {
            _running = running;
        }

        public void Update(float deltaTime)
        {
            if (!_running) return;
            _accumulator += deltaTime;
            var step = _stepTime * _stepScale;
            while (_running && _accumulator >= step)
            {
                _accumulator -= step;
                var tick = CurrentTick;
                OnTick?.Invoke(tick, _stepTime);
                PostTick?.Invoke(tick, _stepTime);
                CurrentTick = tick + 1;
            }
        }

        /// <summary>
        /// Keeps the client one round trip (in ticks) plus a small margin ahead of the server: far
        /// behind it runs the missing ticks at once, far ahead it waits, and near the target it
        /// runs slightly faster or slower.
        /// </summary>
        public void DriftTick(int serverTick, float roundTripTime)
        {
            var target = serverTick + (int)Math.Ceiling(Math.Max(roundTripTime, 0f) / _stepTime) + Margin;
            // Ticks already owed (or waited for) count, so several snapshots in one frame don't add up.
            var behind = target - (CurrentTick + (int)(_accumulator / _stepTime));
            if (Math.Abs(behind) > JumpThreshold)
            {
                _accumulator += behind * _stepTime;
                _stepScale = 1f;
            }
            else
            {
                _stepScale = behind > 0 ? 0.95f : behind < 0 ? 1.05f : 1f;
            }
        }
    }
}
