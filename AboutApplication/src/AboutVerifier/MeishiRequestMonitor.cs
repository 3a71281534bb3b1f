/*
 * Writes the progress and outcome of a business-card digitization request onto that request's CRM
 * entry in module MODULE. Callers build a step-1 result with CreateResultValueStep1 and pass it to
 * the first SetStatus overload, or pass a provisional-registration result to the second. Both
 * overloads map their values to custom fields and hand them to Set, which makes one SetEntry call
 * and throws if no entry ID comes back.
 */
using System;
using System.Collections.Generic;
using AboutSugarCrm;

namespace AboutVerifier
{
    /// <summary>
    /// 名刺データ化依頼の状態を、依頼の SugarCRM エントリ (velmetix_ScanDataContainers) に書く
    /// </summary>
    public static class MeishiRequestMonitor
    {
        public const string MODULE = "velmetix_ScanDataContainers";

        public static RequestSerializeResultValueStep1 CreateResultValueStep1(int resultCode, int requestReadCount, int resultCardCount, int requestErrorCount, string errorDescription, string description, string requestedPath)
        {
            return new RequestSerializeResultValueStep1
            {
                ResultCode = resultCode,
                RequestReadCount = requestReadCount,
                ResultCardCount = resultCardCount,
                RequestErrorCount = requestErrorCount,
                ErrorDescription = errorDescription,
                Description = description,
                RequestedPath = requestedPath,
            };
        }

        /// <summary>
        /// 状態 status2_c (Step1: 結果コード 0 は step1_completed、1 は step1_warning、それ以外は step1_error; Warning: warning)
        /// と結果の件数・説明・出力先を書く
        /// </summary>
        public static void SetStatus(SugarCrmSession session, string entryId, RequestSerializeResultValueStep1 result, RequestSerializeApplicationType type)
        {
            // A null result is written as code 0 with zero counts and empty texts, which maps to
            // step1_completed under Step1.
            RequestSerializeResultValueStep1 value = result ?? new RequestSerializeResultValueStep1();
            // The Warning type sets the status on its own; otherwise the code picks one of the
            // step-1 states, e.g. code 2 gives step1_error.
            string status = type == RequestSerializeApplicationType.Warning ? "warning"
                : value.ResultCode == 0 ? "step1_completed"
                : value.ResultCode == 1 ? "step1_warning"
                : "step1_error";
            Set(session, entryId, new Dictionary<string, object>
            {
                { "status2_c", status },
                { "result_code_c", value.ResultCode },
                { "request_read_count_c", value.RequestReadCount },
                { "card_count_c", value.ResultCardCount },
                { "request_error_count_c", value.RequestErrorCount },
                { "error_description_c", value.ErrorDescription ?? string.Empty },
                { "result_description_c", value.Description ?? string.Empty },
                { "requested_path_c", value.RequestedPath ?? string.Empty },
            });
        }

        /// <summary>
        /// 仮登録の結果を書く: すべて成功なら temporary_registered_c = 1、登録した名刺と報告の ID
        /// </summary>
        public static void SetStatus(SugarCrmSession session, string entryId, TemporaryResistrationResult result)
        {
            // Only when all three flags are true is "1" written; the IDs are written either way.
            // result must not be null, since this overload has no fallback.
            bool registered = result.TemporaryBusinessCard && result.DailyReport && result.UpdateScennedProfile;
            Set(session, entryId, new Dictionary<string, object>
            {
                { "temporary_registered_c", registered ? "1" : "0" },
                { "temporary_business_card_ids_c", result.TemporaryBusinessCardIds == null ? string.Empty : string.Join(",", result.TemporaryBusinessCardIds) },
                { "daily_report_id_c", result.DailyReportId ?? string.Empty },
            });
        }

        private static void Set(SugarCrmSession session, string entryId, Dictionary<string, object> fields)
        {
            SugarCrmSetEntryResponse response = session.SetEntry(MODULE, fields, entryId);
            // A response without an ID counts as failure, and the exception carries the entry ID
            // and the response's error text.
            if (string.IsNullOrEmpty(response.Id))
            {
                throw new Exception(string.Format("依頼の状態を更新できません。ID：{0} エラー：{1}", entryId, response.ErrorDescription));
            }
        }
    }
}
