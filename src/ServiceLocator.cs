using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Global registry of services, keyed by the type they are registered under.
/// </summary>
public static class ServiceLocator
{
    private static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

    /// <summary>
    /// A second registration under the same type replaces the first.
    /// </summary>
    public static void Register<T>(T service)
    {
        _services[typeof(T)] = service;
        Debug.Log($"[ServiceLocator] Registered {typeof(T).Name}.");
    }

    /// <summary>
    /// Returns null when nothing is registered under the type.
    /// </summary>
    public static T Resolve<T>() where T : class
    {
        return _services.TryGetValue(typeof(T), out object service) ? (T)service : null;
    }
}
