using System;
using System.Collections.Generic;
using System.Reflection;

namespace PadForge.Common;

/// <summary>
/// A multicast delegate list that references its targets weakly.
/// </summary>
internal sealed class WeakHandlers<T> where T : Delegate
{
    private readonly object _lock = new();
    /// <summary>
    /// Targets are held weakly, so a subscriber can be collected while still registered.
    /// </summary>
    private readonly List<(T Invoke, WeakReference<object?> Target, MethodInfo Method)> _entries = new();
}
