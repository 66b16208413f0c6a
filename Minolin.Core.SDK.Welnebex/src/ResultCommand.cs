/*
 * Pairs a command code with its reply: ResultCommand carries a finished result, while TaskRequest
 * is a pending completion source that recognizes its reply by comparing command codes.
 */
using System.Threading.Tasks;

namespace Minolin.Core.SDK.Welnebex
{
    class ResultCommand<T> : IResultCommand<T>
    {
        public ResultCommand(T result, WelnebexCMD welnebexCMD)
        {
            Result = result;
            Request = welnebexCMD;
        }
        public T Result { get; }

        public WelnebexCMD Request { get; }
    }
    class TaskRequest : TaskCompletionSource<IResultCommand>, IResultCommand
    {
        public TaskRequest(WelnebexCMD Expected)
        {
            Request = Expected;
            Temporary = null;
        }

        public WelnebexCMD Request { get; private set; }

        /// <summary>
        /// Matches on the command code alone, so any reply carrying the same code is accepted.
        /// </summary>
        public bool IsExpected(IResultCommand resultCommand)
        {
            return Request == resultCommand.Request;
        }
        public bool IsExpected(WelnebexCMD Request)
        {
            return this.Request == Request;
        }
        /// <summary>
        /// Extra slot a caller can fill while the request is pending; it starts null.
        /// </summary>
        public object? Temporary { get; set; }
    }
}
