/*
 * Checks whether a card's additional data carries an open_status entry and logs the outcome,
 * tagged with the caller's method name and line number.
 */
using AboutUtil;
using HotProfile.MeishiCenter.Request.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Helpers = AboutUtil.Helpers;

namespace RenroVan.Model.Extension
{
    static class BusinessCardAdditionalDataExtension
    {
        internal static bool ExistOpenStatus(this IEnumerable<BusinessCardAdditionalData> businessCardAdditionalDatas,
    [CallerLineNumber] int callerLineNumber = -1)
        {
            // A null sequence returns false without logging.
            if (businessCardAdditionalDatas == null)
            {
                return false;
            }

            // Frame 1 is the calling method; together with the compiler-supplied line number it
            // locates the check in the log.
            var stackFrame = new StackFrame(1);
            var methodFullName = $"{AboutUtil.Helpers.GetMethodFullName(stackFrame.GetMethod())} {callerLineNumber}";

            if (businessCardAdditionalDatas.Any(n => n.Name == "open_status"))
            {
                // SingleOrDefault throws InvalidOperationException when more than one open_status
                // entry exists.
                LogWriter.Write(LogLevel.Message, $"公開ステータス = {businessCardAdditionalDatas.SingleOrDefault(n => n.Name == "open_status")?.Value}", methodFullName);
                return true;
            }

            // When the entry is missing, the logged message includes the full current stack trace.
            LogWriter.Write(LogLevel.Message, string.Join(Environment.NewLine
                , new[]
                {
                            $"[Fatal Error] 公開ステータスが確認できませんでした。"
                            , $"StackTrace = {Environment.StackTrace}"
                            , methodFullName
                }), Helpers.GetMethodFullName(MethodBase.GetCurrentMethod()));

            return false;
        }
    }
}
