// Stand-in for NPack.MersenneTwister: the MT19937 generator (32-bit, seeded by init_genrand), so one
// seed always gives one sequence.

namespace NPack
{
    public class MersenneTwister
    {
        const int N = 624;
        const int M = 397;

        readonly uint[] _mt = new uint[N];
        int _mti;

        public MersenneTwister(int seed)
        {
            _mt[0] = (uint)seed;
            for (_mti = 1; _mti < N; _mti++)
                _mt[_mti] = unchecked(1812433253u * (_mt[_mti - 1] ^ (_mt[_mti - 1] >> 30)) + (uint)_mti);
        }

        uint NextUInt()
        {
            if (_mti >= N)
            {
                for (int k = 0; k < N; k++)
                {
                    uint y = (_mt[k] & 0x80000000u) | (_mt[(k + 1) % N] & 0x7fffffffu);
                    _mt[k] = _mt[(k + M) % N] ^ (y >> 1) ^ ((y & 1u) != 0 ? 0x9908b0dfu : 0u);
                }
                _mti = 0;
            }
            uint r = _mt[_mti++];
            r ^= r >> 11;
            r ^= (r << 7) & 0x9d2c5680u;
            r ^= (r << 15) & 0xefc60000u;
            r ^= r >> 18;
            return r;
        }

        /// <summary>minValue inclusive, maxValue exclusive (minValue when the range is empty).</summary>
        public int Next(int minValue, int maxValue)
        {
            if (maxValue <= minValue) return minValue;
            // 53-bit draw in [0, 1), as genrand_res53.
            double d = ((NextUInt() >> 5) * 67108864.0 + (NextUInt() >> 6)) * (1.0 / 9007199254740992.0);
            return minValue + (int)(d * ((long)maxValue - minValue));
        }

        /// <summary>[0, 1) with 24 random bits.</summary>
        public float NextSingle()
        {
            return (NextUInt() >> 8) * (1f / 16777216f);
        }
    }
}
