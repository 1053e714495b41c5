// Stand-in for WinRT's Windows.Foundation.Collections.ValueSet, which is not in Mono or on NuGet
// here: a string-to-object dictionary.
using System.Collections.Generic;

namespace Windows.Foundation.Collections
{
    public sealed class ValueSet : Dictionary<string, object>
    {
    }
}
