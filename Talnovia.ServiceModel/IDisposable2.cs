using System;

namespace Talnovia.ServiceModel;

/// <summary>
/// Adds a Disposed event and IsDispose status check
/// </summary>
public interface IDisposable2 : IDisposable
{
    bool IsDisposed { get; }
    event EventHandler Disposed;
}
