/*
 * Exposes an address as four bytes, named as two net parts and two host parts.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public interface IIP
    {
        byte NetOne { get; }
        byte NetTwo { get; }
        byte HostOne { get; }
        byte HostTwo { get; }
    }
}
