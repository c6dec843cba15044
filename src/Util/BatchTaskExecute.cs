/*
 * Declares a generic completion callback and internal contracts for reporting a finished
 * BatchTaskInfo and describing a task batch's owner window, texts, count and failures.
 */
using System.Windows.Forms;

using VirtualInfrastructure.Utils;

namespace VpxClientCommon.Util
{
    public delegate void CompletedHandler<T>(T task);

    interface TaskCompletionNotifier
    {
        void NotifyTaskCompleted(BatchTaskInfo task);
    }

    interface ITaskBatchInfo
    {
        IWin32Window Owner { get; }
        string Title { get; }
        string Message { get; }
        int TaskCount { get; }
        ReadOnlyList<BatchTaskInfo> FailedTasks { get; }
    }
}
