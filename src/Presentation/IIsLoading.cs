/*
 * Loading flag plus gameObject, a property that every Unity Component already supplies.
 */
using UnityEngine;

namespace Assets.Code.Presentation
{
    public interface IIsLoading
    {
        bool IsLoading { get; }
        GameObject gameObject { get; }
    }
}
