/*
 * Runs background jobs one at a time and counts them. RaiseUIMessage chains each message onto the
 * previous task, so OnUIMessage handlers run in queue order on the thread pool. RaiseStatus counts
 * finished jobs, fills the two counter placeholders and then passes the text to OnStatusChange.
 * Both counters and the task chain are guarded by one lock.
 */
using System;
using System.Threading.Tasks;

namespace ReflectionStudio.Core.Events
{
    public enum StatusEventType
    {
        Handled
    }

    /// <summary>
    /// 页面与后台工作之间的消息：UI消息逐个在后台执行，状态消息交给窗口显示
    /// </summary>
    public class EventDispatcher
    {
        public static readonly EventDispatcher Instance = new EventDispatcher();

        /// <summary>后台执行的工作（sender, data）</summary>
        public event Action<object, object> OnUIMessage;
        /// <summary>要显示的状态</summary>
        public event Action<string, StatusEventType> OnStatusChange;

        private readonly object jobLock = new object();
        private Task lastJob = Task.CompletedTask;
        private int TotalJobs = 0;
        private int FinishedJobs = 0;

        public void RaiseUIMessage(object sender, object data)
        {
            lock (jobLock)
            {
                TotalJobs++;
                //一次只执行一个工作
                lastJob = lastJob.ContinueWith(delegate(Task previous)
                {
                    // The handler list is read when the job runs, not when it is queued, so a
                    // subscriber added in between still receives the message.
                    if (OnUIMessage != null)
                        OnUIMessage(sender, data);
                }, TaskScheduler.Default);
            }
        }

        public void RaiseStatus(string strMessage, StatusEventType type)
        {
            lock (jobLock)
            {
                if (type == StatusEventType.Handled)
                    FinishedJobs++;
                // For example, after three Handled messages with five jobs queued,
                // "<-FinishedJobs->/<-TotalJobs->" becomes "3/5". Nothing here resets the
                // counters, so they keep counting for the whole process.
                strMessage = strMessage.Replace("<-FinishedJobs->", FinishedJobs.ToString()).Replace("<-TotalJobs->", TotalJobs.ToString());
            }
            // Subscribers are called outside the lock, on the raising thread, which may be a pool
            // thread; a UI subscriber must marshal the call itself.
            if (OnStatusChange != null)
                OnStatusChange(strMessage, type);
        }
    }
}
