/*
 * Logs in to a token-based Web API, then sends module records, files and notices with the token it
 * got. Login posts the company code, user code and password to the tokens endpoint and keeps the
 * returned user token. Every later call starts from CreateParameters, which puts the company code,
 * user code and that token first in the parameter list. SetEntry flattens a field dictionary into
 * repeated parameters, the image and file calls post a file with those parameters, and the other
 * calls post plain parameters to endpoints named after the module. Login must succeed first,
 * because until then the session properties are null, and Dispose clears the token.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AboutHotProfile.Util
{
    /// <summary>
    /// HOT Profile Web API のセッション: tokens でログインし、そのトークンでモジュールのレコードを登録・削除する
    /// </summary>
    public class HotProfileSession : IDisposable
    {
        /// <summary>名刺画像の面</summary>
        public enum ImageFileType
        {
            /// <summary>
            /// Front is sent as image_type front, and Back is sent as back.
            /// </summary>
            Front,
            Back
        }

        /// <summary>お知らせの方法</summary>
        public enum NotificationMethod
        {
            /// <summary>
            /// SideMenuNotification is sent as side_menu, and any other value is sent as mail.
            /// </summary>
            SideMenuNotification,
            MailNotification
        }

        /// <summary>API のアドレス (例: http://server/api/v1/)</summary>
        public string Url { get; private set; }

        /// <summary>
        /// Set only by a successful Login and sent as company_code on every later call.
        /// </summary>
        public string CompanyCode { get; private set; }

        public string UserCode { get; private set; }

        /// <summary>
        /// Taken from the login response, but CreateParameters never sends it.
        /// </summary>
        public string UserId { get; private set; }

        /// <summary>
        /// Sent as user_token by CreateParameters, and set back to null by Dispose.
        /// </summary>
        public string UserToken { get; private set; }

        /// <summary>
        /// tokens でログインする。失敗したら例外
        /// </summary>
        public HotProfileTokensResponse Login(string url, string companyCode, string user, string password)
        {
            // This call cannot use CreateParameters, because the token those parameters carry is
            // what it obtains.
            HotProfileTokensResponse response = HotProfileRestClient.Post<HotProfileTokensResponse>(url, "tokens", new List<UriParameter>
            {
                new UriParameter { Name = "company_code", Value = companyCode },
                new UriParameter { Name = "code", Value = user },
                new UriParameter { Name = "password", Value = password },
            });
            // A null response, an error flag or an empty token all count as failure, and nothing
            // is stored before this check. A failed Login therefore leaves any earlier session in
            // place.
            if (response == null || response.Error || string.IsNullOrEmpty(response.UserToken))
            {
                throw new HotProfileApiException("HOT Profile にログインできません。" + response);
            }
            Url = url;
            CompanyCode = companyCode;
            UserCode = user;
            UserId = response.UserId;
            UserToken = response.UserToken;
            return response;
        }

        /// <summary>
        /// module にレコードを登録する。値は文字列、配列 (name[])、CustomFieldParam (name[select], name[values][])
        /// </summary>
        public HotProfileSetEntryResponse SetEntry(string module, Dictionary<string, object> fields)
        {
            // The order of the checks matters. A string is also IEnumerable, so without the string
            // test "abc" would become three parameters. For example, {tags: [a, b], name: x}
            // becomes tags[]=a, tags[]=b, name=x.
            List<UriParameter> parameters = CreateParameters();
            foreach (KeyValuePair<string, object> field in fields)
            {
                CustomFieldParam custom = field.Value as CustomFieldParam;
                if (custom != null)
                {
                    // For a field f, a CustomFieldParam with Select true and values [1, 2] becomes
                    // f[select]=true, f[values][]=1 and f[values][]=2.
                    parameters.Add(new UriParameter { Name = field.Key + "[select]", Value = custom.Select ? "true" : "false" });
                    AddValues(parameters, field.Key + "[values][]", custom.Values);
                }
                else if (field.Value is IEnumerable && !(field.Value is string))
                {
                    AddValues(parameters, field.Key + "[]", (IEnumerable)field.Value);
                }
                else
                {
                    // A null value is still sent, as an empty value, instead of being left out.
                    parameters.Add(new UriParameter { Name = field.Key, Value = field.Value == null ? string.Empty : field.Value.ToString() });
                }
            }
            // The endpoint is the module name followed by /set_entry, relative to Url. An error in
            // the response is returned as it is, not thrown.
            return HotProfileRestClient.Post<HotProfileSetEntryResponse>(Url, module + "/set_entry", parameters);
        }

        /// <summary>
        /// module のレコード id に名刺画像 (表/裏) を登録する
        /// </summary>
        public HotProfileSetImageFileResponse SetImageFile(string module, string id, ImageFileType type, string path)
        {
            List<UriParameter> parameters = CreateParameters();
            parameters.Add(new UriParameter { Name = "id", Value = id });
            parameters.Add(new UriParameter { Name = "image_type", Value = type == ImageFileType.Front ? "front" : "back" });
            // The file at path goes under the part name image, together with the session
            // parameters, id and image_type.
            return HotProfileRestClient.PostFile<HotProfileSetImageFileResponse>(Url, module + "/set_image_file", parameters, "image", path);
        }

        /// <summary>
        /// 報告 (daily_reports) reportId のファイル項目 fieldName にファイルを添付する
        /// </summary>
        public HotProfileSetFileResponse SetFileDailyReportsModule(string reportId, string fieldName, string path)
        {
            List<UriParameter> parameters = CreateParameters();
            parameters.Add(new UriParameter { Name = "id", Value = reportId });
            parameters.Add(new UriParameter { Name = "field_name", Value = fieldName });
            // The module is fixed to daily_reports here, and the file goes under the part name
            // file.
            return HotProfileRestClient.PostFile<HotProfileSetFileResponse>(Url, "daily_reports/set_file", parameters, "file", path);
        }

        /// <summary>
        /// module のレコード id をユーザーに知らせる
        /// </summary>
        public HotProfileNotificationResponse Notification(string module, string id, string displayTemplateId, NotificationMethod method, string[] userIds)
        {
            List<UriParameter> parameters = CreateParameters();
            parameters.Add(new UriParameter { Name = "id", Value = id });
            parameters.Add(new UriParameter { Name = "display_template_id", Value = displayTemplateId });
            parameters.Add(new UriParameter { Name = "notification_method", Value = method == NotificationMethod.SideMenuNotification ? "side_menu" : "mail" });
            // A null userIds sends no user_ids[] at all, and each id becomes its own user_ids[]
            // entry.
            AddValues(parameters, "user_ids[]", userIds ?? new string[0]);
            return HotProfileRestClient.Post<HotProfileNotificationResponse>(Url, module + "/notification", parameters);
        }

        /// <summary>
        /// module のレコード id を削除する。API がエラーを返したら例外
        /// </summary>
        public HotProfileDeleteEntryResponse DeleteEntry(string module, string id)
        {
            List<UriParameter> parameters = CreateParameters();
            parameters.Add(new UriParameter { Name = "id", Value = id });
            HotProfileDeleteEntryResponse response = HotProfileRestClient.Post<HotProfileDeleteEntryResponse>(Url, module + "/delete_entry", parameters);
            // Only this method and Login turn an API error into HotProfileApiException; the other
            // calls leave the check to the caller.
            if (response.Error)
            {
                throw new HotProfileApiException(response.ToString());
            }
            return response;
        }

        /// <summary>
        /// module のレコードの page ページ目 (1から) を displayNumber 件ずつ取得する
        /// </summary>
        public HotProfileGetEntryListResponse GetEntryList(string module, int page, int displayNumber)
        {
            List<UriParameter> parameters = CreateParameters();
            // Sent without a range check. For example, page 2 with displayNumber 50 sends
            // page[number]=2 and page[display_number]=50.
            parameters.Add(new UriParameter { Name = "page[number]", Value = page.ToString() });
            parameters.Add(new UriParameter { Name = "page[display_number]", Value = displayNumber.ToString() });
            return HotProfileRestClient.Post<HotProfileGetEntryListResponse>(Url, module + "/get_entry_list", parameters);
        }

        /// <summary>
        /// A new list is built for every call, so each request can append its own parameters after
        /// the three session values.
        /// </summary>
        private List<UriParameter> CreateParameters()
        {
            return new List<UriParameter>
            {
                new UriParameter { Name = "company_code", Value = CompanyCode },
                new UriParameter { Name = "code", Value = UserCode },
                new UriParameter { Name = "user_token", Value = UserToken },
            };
        }

        /// <summary>
        /// Adds one parameter per element, all under the same name, so the API receives a repeated
        /// key. A null element becomes an empty value, and an empty sequence adds nothing.
        /// </summary>
        private static void AddValues(List<UriParameter> parameters, string name, IEnumerable values)
        {
            foreach (object value in values)
            {
                parameters.Add(new UriParameter { Name = name, Value = value == null ? string.Empty : value.ToString() });
            }
        }

        /// <summary>
        /// Only the local token is cleared and no request is sent; Url and the codes keep their
        /// values.
        /// </summary>
        public void Dispose()
        {
            UserToken = null;
        }
    }

    /// <summary>
    /// HOT Profile API がエラーを返した
    /// </summary>
    public class HotProfileApiException : Exception
    {
        /// <summary>
        /// Login and DeleteEntry pass the response's string form in the message.
        /// </summary>
        public HotProfileApiException(string message) : base(message)
        {
        }
    }
}
