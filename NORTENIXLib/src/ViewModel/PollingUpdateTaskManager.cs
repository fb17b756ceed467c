/*
 * Runs an update once and then, if polling is on, again at a fixed period until stopped. Start
 * first stops any running loop and awaits it, so at most one loop runs per manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using NORTENIX.Settings;

namespace NORTENIX.ViewModel
{
    public class PollingUpdateTaskManager : IPollingUpdateTaskManager
    {
        private readonly Func<Task> m_oUpdate;
        private readonly PollingParameters m_oPolling;
        private CancellationTokenSource m_oCancel;
        private Task m_oLoop = Task.CompletedTask;

        public PollingUpdateTaskManager(Func<Task> update, PollingParameters polling)
        {
            m_oUpdate = update;
            // A null polling setting falls back to the defaults.
            m_oPolling = polling ?? PollingParameters.Default;
        }

        public async Task StartUpdateAyncPeridically()
        {
            await StopUpdatePeridically();
            // The first update runs at once and is awaited; its exceptions reach the caller,
            // unlike those in the loop.
            await m_oUpdate();
            if (!m_oPolling.IsActivated)
            {
                return;
            }
            m_oCancel = new CancellationTokenSource();
            // Not awaited: the loop runs on until StopUpdatePeridically cancels it.
            m_oLoop = Loop(m_oCancel.Token);
        }

        public async Task StopUpdatePeridically()
        {
            m_oCancel?.Cancel();
            // Before any start this is the completed task, so stopping returns at once.
            await m_oLoop;
        }

        /// <summary>
        /// Runs on the caller's context, so updates reach the page on its thread.
        /// </summary>
        private async Task Loop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Cancelling during the wait ends the loop. Other failures are logged and the
                    // next round follows, so updates come once per period plus the time the update
                    // takes.
                    await Task.Delay(m_oPolling.Period, token);
                    await m_oUpdate();
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception exception)
                {
                    Log.ForContext<PollingUpdateTaskManager>().Error("Updating failed. {Exception}", exception);
                }
            }
        }
    }
}
