using System;

namespace Talnovia.ServiceModel;

/// <summary>
/// Indicates a target type should attempt to load the target service
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
public class TypeServiceAttribute : Attribute
{
    public Type TargetService { get; set; }
    public Type TargetType    { get; set; }
    public int Priority       { get; set; }
    public bool AutoLoad      { get; set; } = true;
}
