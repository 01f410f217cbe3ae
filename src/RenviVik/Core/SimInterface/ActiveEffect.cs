using System;

namespace RenviVik.Core.SimInterface
{
    // A two-state timer for an air effect: while Active each frame applies the effect, while Cooldown the
    // effect rests. Each state lasts StateDurationMs, then the effect changes to the other one.
    internal class ActiveEffect
    {
        private const long StateDurationMs = 5000;

        private readonly Action<string> log;
        private readonly long stateStartMs;
        private readonly EffectState state;

        public ActiveEffect(Action<string> log, long nowMs, EffectState state)
        {
            this.log = log;
            this.stateStartMs = nowMs;
            this.state = state;
        }

        // returns the effect for the next frame: this one, or a new one in the other state
        public ActiveEffect ChangeState(long nowMs, Action apply)
        {
            if (nowMs - stateStartMs >= StateDurationMs)
            {
                EffectState nextState = state == EffectState.Active ? EffectState.Cooldown : EffectState.Active;
                log("Effect state changed to " + nextState);
                return new ActiveEffect(log, nowMs, nextState);
            }

            if (state == EffectState.Active)
            {
                apply();
            }

            return this;
        }
    }
}
