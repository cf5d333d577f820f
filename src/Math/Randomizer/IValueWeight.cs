namespace Assets.Code.Math.Randomizer
{
    /// <summary>
    /// Pairs a value with its chance and converts itself to a ValueWeight.
    /// </summary>
    public interface IValueWeight<T>
    {
        T GetValue();

        float GetChance();

        ValueWeight<T> ToValueWeight();
    }
}
