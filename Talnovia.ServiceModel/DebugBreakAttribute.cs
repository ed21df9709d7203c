using System;

namespace Talnovia.ServiceModel;

/// <summary>
/// Indicates that a breakpoint should be placed on the related constructor during debugging
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
public class DebugBreakAttribute : Attribute
{
}
