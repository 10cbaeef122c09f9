/*
 * Lets Check succeed at most once per given number of milliseconds.
 */
using System;

namespace CommonContracts
{
    internal class Throttler
    {
        private readonly float _ms;
        private DateTime _lastCall;

        public Throttler(long ms)
        {
            _ms = ms;
        }

        public bool Check()
        {
            var now = DateTime.Now;
            // Elapsed time equal to the interval still fails. The first call passes because the
            // last time starts at DateTime's default, far in the past.
            if ((now - _lastCall).TotalMilliseconds <= _ms)
            {
                return false;
            }

            _lastCall = now;
            return true;

        }
    }
}
