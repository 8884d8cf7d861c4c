/*
 * A generic null test and a two-valued store result.
 */
using System;

namespace Renranex.IO;

public static class OrNotNull
{
    public static bool isNotNull<T>(T value)
    {
        return value != null;
    }
}

[Serializable]
public enum StoreResponse
{
    Success,
    Fail
}
