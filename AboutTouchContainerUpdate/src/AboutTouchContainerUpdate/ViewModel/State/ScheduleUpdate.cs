/*
 * Shows a countdown before an unattended update and decides whether the target program can be
 * stopped now, after waiting, or not at all. MoveNext asks the context's target controller whether
 * it is busy. If the target is idle, it runs the pre-update countdown and hands over to
 * StopProgramState. If the target is busy, it polls the controller between retry countdowns until
 * TotalRetrySpan has elapsed. If the target is still busy after that, it gives up with
 * TargetProgramIsNotReadyToUpdate.
 */
using AboutTouchContainerUpdate.ViewModel.State;
using AboutTouchContainerUpdate.Properties;
using AboutUtil;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace AboutTouchContainerUpdate.ViewModel.State
{
    public class ScheduleUpdate : ViewModelStateBase
    {
        public TimeSpan TotalRetrySpan { get; set; }
        public Countdowner RetryCountdown { get; set; }
        public Countdowner BeforeUpdateContdowner { get; set; }

        public ScheduleUpdate( Version latestVersion, Version currentVersion )
        {
            // Settings values are milliseconds. The resource is formatted with both versions while
            // "{0}" is passed as an argument, so it survives as a literal placeholder. The second
            // Format then fills it with the friendly form of the countdown time.
            var time = TimeSpan.FromMilliseconds( Settings.Default.BeforeUpdateCountdown );
            var format = string.Format( MainWindowResource.UpdateAfterXSeconds, latestVersion, currentVersion, "{0}" );
            Message = string.Format( format, time.ToFriendlyString() );
            ShowHyperlink = false;
            ShowLoadingIcon = false;
            TotalRetrySpan = TimeSpan.FromMilliseconds( Settings.Default.TotalRetry );
            RetryCountdown = new Countdowner
            {
                TimeSpan = TimeSpan.FromMilliseconds( Settings.Default.BeforeUpdateRetryInterval ),
                MessageFormat = string.Format( MainWindowResource.RetryUpdate, latestVersion, currentVersion, "{0}" ),
            };
            BeforeUpdateContdowner = new Countdowner
            {
                TimeSpan = time,
                MessageFormat = format,
            };
        }

        public override async Task<ViewModelStateBase> MoveNext( RunUpdateContext context )
        {
            if(context.UpdateTargetController.IsBusy() == false)
            {
                LogWriter.Write( LogLevel.Normal, "スケジュール更新を行います。(ユーザー操作なし)", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
                await BeforeUpdateContdowner.Countdown( this );
                return new StopProgramState();
            }
            else
            {
                LogWriter.Write( LogLevel.Normal, "スケジュール更新を行おうとしましたが、ユーザー操作中なので待機します。", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );

                // The deadline is checked only before each retry countdown, so the wait can run
                // past TotalRetrySpan by the length of one retry countdown. With a zero span the
                // loop never runs and only the final check decides.
                var end = DateTime.Now + TotalRetrySpan;
                while(DateTime.Now < end)
                {
                    if( context.UpdateTargetController.IsBusy() == false )
                    {
                        LogWriter.Write( LogLevel.Normal, "待機後、ユーザー操作が完了しアップデート可能になりました。", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
                        // Returning here skips BeforeUpdateContdowner, so an update that follows a
                        // wait starts without the pre-update countdown.
                        return new StopProgramState();
                    }
                    else
                    {
                        await RetryCountdown.Countdown( this );
                    }
                }

                // A final check after the deadline catches the target becoming idle during the
                // last retry countdown.
                if( context.UpdateTargetController.IsBusy() == false )
                {
                    LogWriter.Write( LogLevel.Normal, "待機後、ユーザー操作が完了しアップデート可能になりました。", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
                    return new StopProgramState();
                }
                else
                {
                    LogWriter.Write( LogLevel.Normal, $"{TotalRetrySpan.ToFriendlyString()}待機しましたが、ユーザー操作が完了しなかったのでアップデートをスキップします。", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
                    var currentVersion = context.UpdateNecessityChecker.GetLatestVersion().Result;
                    var latestVersion = context.UpdateNecessityChecker.CurrentVersion;
                    return new TargetProgramIsNotReadyToUpdate( currentVersion, latestVersion );
                }
            }
        }
    }
}
