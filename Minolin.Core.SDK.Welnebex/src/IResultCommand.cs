/*
 * Ties the WelnebexCMD Request to a nullable Result of type T in the generic form.
 */
namespace Minolin.Core.SDK.Welnebex
{
    internal interface IResultCommand
    {
        public WelnebexCMD Request { get; }
    }

    internal interface IResultCommand<T> : IResultCommand
    {
        public T? Result { get; }
    }
}
