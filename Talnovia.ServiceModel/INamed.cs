namespace Talnovia.ServiceModel;

/// <summary>
/// Adds a Name to an object
/// </summary>
public interface INamed
{
    string Name { get; }
}
