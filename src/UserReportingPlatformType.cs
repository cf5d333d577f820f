/*
 * Choice between default and async user reporting platforms; serializable in Unity.
 */
using System;

[Serializable]
public enum UserReportingPlatformType
{
    Default,
    Async
}
