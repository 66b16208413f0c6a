/*
 * Uint flags with a single named bit, Initialize, besides None.
 */
namespace Minolin.Core.SDK.Welnebex
{
    [Flags]
    internal enum InitializeFlags : uint
    {
        None = 0,
        Initialize = 1
    }
}
