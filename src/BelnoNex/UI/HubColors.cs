using System;
using System.Linq;
using System.Numerics;

namespace BelnoNex.UI;

/// <summary>The resolved colour of a hub style key.</summary>
public static class HubColors
{
    public static Vector4 Get(string key)
        => HubStyle.Resolve(HubStyle.Colors.First(o => string.Equals(o.Key, key, StringComparison.OrdinalIgnoreCase)));
}
