using System;
using System.Threading.Tasks;

namespace FileManager.Eip
{
    /// <summary>TaskEx.Run as the async compatibility package named it; Task.Run does the work.</summary>
    static class TaskEx
    {
        public static Task Run(Action action)
        {
            return Task.Run(action);
        }
    }
}
