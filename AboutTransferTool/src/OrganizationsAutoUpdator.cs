/*
 * Runs a caller-supplied Action through a Quartz scheduler. Start schedules it daily at the
 * configured hour and minute, and RetryStart schedules a single run after a configured number of
 * minutes. Both use StartImp, which creates the scheduler on first use, replaces any job with the
 * same key and passes the Action to UpdateJob through the JobDataMap. End deletes the last job and
 * shuts the scheduler down, after which Start can be called again.
 */
using AboutUtil;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using Quartz;
using Quartz.Impl;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace AboutTransferTool
{
    public class OrganizationsAutoUpdator
    {
        /// <summary>
        /// Null before the first StartImp and after End; Start uses this to refuse a second start.
        /// </summary>
        private IScheduler m_scheduler = null;

        /// <summary>
        /// Holds only the most recently scheduled job, which is the one End deletes.
        /// </summary>
        private IJobDetail m_job;

        internal void Start(Action action)
        {
            // RetryStart has no such check, so a retry job can be added to a running scheduler.
            if (m_scheduler != null)
                throw new InvalidOperationException("スケジューラーの2重起動禁止。");

            var id = "updateJob";

            var timeOfDay = TimeOfDay.HourAndMinuteOfDay(
                Properties.Settings.Default.StartAutoUpdateHour,
                Properties.Settings.Default.StartAutoUpdateMinute);

            // A 24-hour interval starting at timeOfDay fires once a day; for example, with
            // settings 3 and 30 it fires at 03:30 each day.
            var t = TriggerBuilder.Create()
                .WithDailyTimeIntervalSchedule(s => s
                    .WithIntervalInHours(24)
                    .OnEveryDay()
                    .StartingDailyAt(timeOfDay))
                    .Build();


            StartImp(id, t, action);

            LogWriter.Write(LogLevel.INFO, $"スケジューラーを開始しました。開始時刻:{timeOfDay} id:{id}", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
        }

        internal void RetryStart(Action action)
        {
            var id = "updateJob_retry";

            // A one-shot trigger; with a setting of 10, it fires once, ten minutes from now.
            var t = TriggerBuilder.Create().StartAt(
                DateBuilder.FutureDate(Properties.Settings.Default.RetryIntervalMinuteAutoUpdate, IntervalUnit.Minute)).Build();

            StartImp(id, t, action);

            LogWriter.Write(LogLevel.INFO, $"スケジューラーを開始しました。開始時刻:{t.StartTimeUtc.LocalDateTime.ToShortTimeString()} id:{id}", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
        }

        private void StartImp(string id, ITrigger trigger, Action action)
        {
            if (m_scheduler == null)
            {
                var factory = new StdSchedulerFactory();

                // Blocks on the async Quartz call because this method is synchronous.
                m_scheduler = factory.GetScheduler().GetAwaiter().GetResult();
            }

            m_job = JobBuilder.Create<UpdateJob>().WithIdentity(id, "AboutTransferTool").Build();

            // UpdateJob.Execute reads the Action back under this key.
            m_job.JobDataMap["Action"] = action;

            // Quartz rejects a job whose key already exists, so removing it lets Start or
            // RetryStart be called again with the same id.
            if (m_scheduler.CheckExists(m_job.Key).GetAwaiter().GetResult())
            {
                m_scheduler.DeleteJob(m_job.Key).GetAwaiter().GetResult();
            }

            m_scheduler.ScheduleJob(m_job, trigger).GetAwaiter().GetResult();

            m_scheduler.Start().GetAwaiter().GetResult();
        }

        public void End()
        {
            if (m_scheduler != null)
            {
                m_scheduler.DeleteJob(m_job.Key).GetAwaiter().GetResult();

                // Quartzスケジューラーを終了します。
                m_scheduler.Shutdown(waitForJobsToComplete: true).GetAwaiter().GetResult();

                // Clearing the scheduler lets a later Start create a new one.
                m_scheduler = null;
            }
        }

    }

    /// <summary>
    /// 更新するジョブ
    /// </summary>
    public class UpdateJob : IJob
    {
        /// <summary>
        /// ジョブの実行
        /// </summary>
        /// <param name="context">ジョブ実行コンテキスト</param>
        public Task Execute(IJobExecutionContext context)
        {
            // Runs on a Quartz worker thread, not the UI thread, so the Action runs there and any
            // exception it throws goes to Quartz.
            LogWriter.Write(LogLevel.INFO, "自動更新を開始しました。", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");

            // 更新処理
            ((Action)context.JobDetail.JobDataMap["Action"]).Invoke();
            return Task.CompletedTask;
        }
    }
}
