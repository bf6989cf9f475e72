// Stand-in for Microsoft.Bcl.Async's TaskEx, which no package registry serves: the two members that
// InstallatorLoading calls, handed on to Task.
using System;

namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static Task Run(Action action)
        {
            return Task.Run(action);
        }

        public static Task<TResult> FromResult<TResult>(TResult result)
        {
            return Task.FromResult(result);
        }
    }
}
