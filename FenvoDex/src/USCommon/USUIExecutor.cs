/*
 * Routes actions to the UI thread. Until InitializeWithDispatcher runs, OnUIThread runs each
 * action inline; afterwards it runs inline on the captured dispatcher's thread and otherwise
 * queues the action without waiting.
 */
using System;
using System.Windows;
using System.Windows.Threading;
namespace FenvoDex.USCommon
{
    public static class USUIExecutor
    {
        /// <summary>
        /// Call this on the UI thread, because it captures the dispatcher of the calling thread.
        /// </summary>
        public static void InitializeWithDispatcher() =>
            executor = CreateUIThread(Dispatcher.CurrentDispatcher);

        static Action<Action> executor = (action) =>
        {
            action();
        };

        static Action<Action> CreateUIThread(Dispatcher disparcher)
        {
            return (action) =>
            {
                if (disparcher.CheckAccess())
                    action();
                else
                    disparcher.BeginInvoke(action);
            };
        }
        public static void OnUIThread(this Action action) => executor(action); // 扩展方法
    }
}
