using System;

namespace Assets.Code.Math.Randomizer
{
    /// <summary>
    /// Cloneable source of random T values; CanGetRandomValue reports whether a draw is possible
    /// before GetRandomValue is called.
    /// </summary>
    public interface IRandomizer<T> : ICloneable
    {
        bool CanGetRandomValue();

        T GetRandomValue(IRandomIdentifierContainer identifierContainer);
    }
}
