/*
 * Exposes the minimum and maximum of a range whose type is comparable to itself.
 */
using System;

namespace Assets.Code.Math
{
    public interface IBounded<T> where T : IComparable<T>
    {
        T GetMinValue();

        T GetMaxValue();
    }
}
