// Stand-in for the URandom plug-in (UnityRandom and ShuffleBagCollection), built on
// NPack.MersenneTwister so that one seed always gives one sequence.
using System.Collections.Generic;
using NPack;

// UnityRandom stands in the global namespace: Brain and others name it without importing URandom.
public class UnityRandom
{
    public MersenneTwister _rand;

    public UnityRandom(int seed)
    {
        _rand = new MersenneTwister(seed);
    }

    /// <summary>
    /// min inclusive, max exclusive (min when max &lt;= min): Range(0, 100) is 0..99. The game's
    /// CustomRandomSymbols indexes the board with Range(0, numSymbolsVisible) and relies on this.
    /// </summary>
    public int Range(int min, int max)
    {
        return _rand.Next(min, max);
    }
}

namespace URandom
{
    /// <summary>
    /// Draws the added items (each weight times) in random order without repeats; once every entry
    /// has been drawn the bag refills with all of them. Adding refills it too.
    /// </summary>
    public class ShuffleBagCollection<T>
    {
        readonly MersenneTwister _rand;
        readonly List<T> _items = new List<T>();
        int _cursor = -1;

        public ShuffleBagCollection(MersenneTwister rand)
        {
            _rand = rand;
        }

        /// <summary>Number of entries, counting each item weight times.</summary>
        public int Size
        {
            get { return _items.Count; }
        }

        public void Add(T item, int weight = 1)
        {
            for (int i = 0; i < weight; i++) _items.Add(item);
            _cursor = _items.Count - 1;
        }

        /// <summary>default(T) when the bag holds nothing.</summary>
        public T Next()
        {
            if (_items.Count == 0) return default(T);
            if (_cursor < 0) _cursor = _items.Count - 1;
            int i = _rand.Next(0, _cursor + 1);
            T item = _items[i];
            _items[i] = _items[_cursor];
            _items[_cursor] = item;
            _cursor--;
            return item;
        }
    }
}
