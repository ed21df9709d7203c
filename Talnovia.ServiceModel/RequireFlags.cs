/*
 * Bit flags that combine with bitwise OR: ImplementFlags are checked by IImplementRule.MatchFlags,
 * and RequireFlags by IServiceRequest.MatchFlags.
 */
using System;

namespace Talnovia.ServiceModel;

//---------------------------------
// Some known attributes

[Flags]
public enum ImplementFlags
{
    None = 0x00,
    NoStore = 0x01,
    Strict = 0x02,
    Optional = 0x04,
    Reference = 0x08,
    /// <summary>
    /// 0x18 is Reference (0x08) plus bit 0x10, so Query always includes Reference.
    /// </summary>
    Query = 0x18,
    Child = 0x20,
    TypeService = 0x40,
    AdaptContext = 0x80,
    ObjectContext = 0x100,
    NotFactory = 0x200,
    Reversed = 0x400,
    ImplementTarget = 0x800,
    Static = 0x1000,
    Cache = 0x2000,
    IsExtension = 0x4000,
    Singleton = 0x8000,
    Local = 0x10000
}

[Flags]
public enum RequireFlags
{
    None = 0x00,
    New = 0x01,
    Local = 0x02,
    Required = 0x04,
    Optional = 0x08,
    Existing = 0x10,
    NotTarget = 0x20
}
