/*
 * Builds request URLs for a REST service, plus two helpers: a SHA-1 hex digest used for the
 * password in the auth URL, and a filter that strips control characters. A UrlCreator holds a base
 * URL and an extension, "xml" or "json". These come either from explicit arguments or from parsing
 * an existing request URL. Every path segment and query value goes through one private UTF-8
 * URL-encoding helper. Most URLs append the current SessionID, so it must be set before building
 * anything except auth and resource-file URLs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AboutRestResponse.Applications;
using AboutRestResponse.Auth;
using AboutRestResponse.Indexes;

namespace AboutRestResponse.API
{
    public class Encoder
    {
        /// <summary>
        /// Filled once by the static constructor with 30 characters to remove: the 32 codes below
        /// 0x20 minus tab, line feed and carriage return, plus DEL.
        /// </summary>
        static List<char> target;
        static Encoder()
        {
            List<char> escapeTarget = new List<char>();
            for (int i = 0x00; i < 0x20; i++)
            {
                if ((i != 0x09) && (i != 0x0a) && (i != 0x0d))
                    escapeTarget.Add((char)i);
            }
            escapeTarget.Add((char)0x7f);
            target = escapeTarget;
        }

        public static string EscapeControlCharacter(string value)
        {
            StringBuilder rtn = new StringBuilder(value);
            for (int i = 0; i < target.Count; i++)
            {
                rtn.Replace(target[i].ToString(), "");
            }

            return rtn.ToString();
        }
    }

    public class SHA1Encrypter
    {
        /// <summary>
        /// Hashes the text's bytes in the given encoding and returns the 20-byte digest as 40
        /// lowercase hex characters, two per byte via "x2".
        /// </summary>
        public static string GetSHA1Hash(String sourceText, Encoding encod)
        {
            System.Security.Cryptography.SHA1 sha1 = new System.Security.Cryptography.SHA1Managed();

            // get specified encoding byte
            Byte[] baseByte = encod.GetBytes(sourceText);

            // compute hash
            Byte[] output = sha1.ComputeHash(baseByte);

            // build string
            StringBuilder sb = new StringBuilder();
            foreach (Byte b in output)
            {
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }
    }


    public enum DataFormat
    {
        XML,
        JSON,
    }

    public class UrlCreator
    {
        public String BaseUrl
        {
            get;
            private set;
        }

        public String ResourceUrl
        {
            get;
            private set;
        }

        public String Format
        {
            get;
            private set;
        }

        public String SessionID
        {
            get;
            set;
        }

        /// <summary>
        /// Recomputed on every read, so changing SessionID affects every URL built afterwards.
        /// </summary>
        private String m_encodedSessionID
        {
            get
            {
                return UrlEncodUTF8(this.SessionID);
            }
        }

        /// <summary>
        /// Any DataFormat value other than XML or JSON falls back to "xml".
        /// </summary>
        public UrlCreator(String baseUrl, DataFormat format, String resourceUrl)
        {
            this.BaseUrl = baseUrl;
            this.ResourceUrl = resourceUrl;

            switch (format)
            {
                case DataFormat.XML:
                    this.Format = "xml";
                    break;

                case DataFormat.JSON:
                    this.Format = "json";
                    break;

                default:
                    this.Format = "xml";
                    break;
            }
        }

        /// <summary>
        /// ResourceUrl is left unset here, so only the two-argument CreateResouceFileUrl gives a
        /// full path from an instance built this way.
        /// </summary>
        public UrlCreator(String requestUrl)
        {
            Uri url = new Uri(requestUrl);
            string fullUri = url.AbsoluteUri;
            this.BaseUrl = Regex.Match(fullUri, @".+RestService.svc/.+?(?=/)", RegexOptions.IgnoreCase).Value;

            // The check covers the whole lowercased URI, host and query included; ".xml" wins when
            // both appear, and with neither, Format stays null.
            string str = fullUri.ToLower();
            if (str.Contains(".xml"))
            {
                this.Format = "xml";
            }
            else if (str.Contains(".json"))
            {
                this.Format = "json";
            }
        }


        /// <summary>
        /// The URL carries the UTF-8 SHA-1 hex digest of the password, never the password itself,
        /// and no session id.
        /// </summary>
        public String CreateAuthUrl(String userName, String password)
        {
            String encryuptedPass = SHA1Encrypter.GetSHA1Hash(password, Encoding.UTF8);

            return String.Format("{0}/auth/{1}/auth_key.{2}?password={3}", this.BaseUrl, UrlEncodUTF8(userName), this.Format, UrlEncodUTF8(encryuptedPass));
        }

        public String CreateSessionUrl(String userName)
        {
            return String.Format("{0}/auth/{1}/session.{2}?session_id={3}", this.BaseUrl, UrlEncodUTF8(userName), this.Format, m_encodedSessionID);
        }

        public String CreateResouceFileUrl(String imageFile)
        {
            return CreateResouceFileUrl(this.ResourceUrl, imageFile);
        }

        /// <summary>
        /// Only the file name is encoded; resourceUrl is used as given.
        /// </summary>
        public String CreateResouceFileUrl(String resourceUrl, String imageFile)
        {
            return String.Format("{0}/{1}", resourceUrl, UrlEncodUTF8(imageFile));
        }

        public String CreateApplicationUrl()
        {
            return String.Format("{0}/applications.{1}?session_id={2}", this.BaseUrl, this.Format, m_encodedSessionID);
        }

        public String CreateApplicationUrl(String app_id)
        {
            return String.Format("{0}/applications/{1}.{2}?session_id={3}", this.BaseUrl, UrlEncodUTF8(app_id), this.Format, m_encodedSessionID);
        }

        public String CreateSettingsUrl(String app_id, String name)
        {
            return String.Format("{0}/applications/{1}/settings/{2}.{3}?session_id={4}", this.BaseUrl, UrlEncodUTF8(app_id), UrlEncodUTF8(name), this.Format, m_encodedSessionID);
        }

        /// <summary>
        /// Names are joined before encoding, so the commas are sent as %2c: names "a","b" become
        /// names=a%2cb.
        /// </summary>
        public String CreateSettingsListUrl(String app_id, params String[] names)
        {
            String namesStr = CreateCommaFormat(names);
            return String.Format("{0}/applications/{1}/settings.{2}?names={3}&session_id={4}", this.BaseUrl, UrlEncodUTF8(app_id), this.Format, UrlEncodUTF8(namesStr), m_encodedSessionID);
        }

        /// <summary>
        /// A null or empty document_source drops that path segment, giving
        /// /indexes/{app_id}.{format}; both forms share the same query string.
        /// </summary>
        public String CreateIndexSearchUrl(String app_id, String document_source, String text, String sort, Boolean reverse, Int32 start_index, Int32 page, params String[] fields)
        {
            String searchQuery = CreateIndexSearchQuery(text, sort, reverse, start_index, page, fields);
            if (String.IsNullOrEmpty(document_source))
            {
                return String.Format("{0}/indexes/{1}.{2}?{3}", this.BaseUrl, UrlEncodUTF8(app_id), this.Format, searchQuery);
            }
            else
            {
                return String.Format("{0}/indexes/{1}/{2}.{3}?{4}", this.BaseUrl, UrlEncodUTF8(app_id), UrlEncodUTF8(document_source), this.Format, searchQuery);
            }
        }

        /// <summary>
        /// Same shape as CreateIndexSearchUrl, with /alerts/{fileName} inserted before the
        /// extension.
        /// </summary>
        public string CreateIndexSearchWithAlertUrl(String fileName, String app_id, String document_source, String text, String sort, Boolean reverse, Int32 start_index, Int32 page, params String[] fields)
        {
            String searchQuery = CreateIndexSearchQuery(text, sort, reverse, start_index, page, fields);
            if (String.IsNullOrEmpty(document_source))
            {
                return String.Format("{0}/indexes/{1}/alerts/{2}.{3}?{4}", this.BaseUrl, UrlEncodUTF8(app_id),UrlEncodUTF8(fileName), this.Format, searchQuery);
            }
            else
            {
                return String.Format("{0}/indexes/{1}/{2}/alerts/{3}.{4}?{5}", this.BaseUrl, UrlEncodUTF8(app_id), UrlEncodUTF8(document_source), UrlEncodUTF8(fileName), this.Format, searchQuery);
            }
        }

        public String CreateAggregationUrl(String app_id, String name)
        {
            return String.Format("{0}/indexes/{1}/aggregations/{2}.{3}?session_id={4}", this.BaseUrl, UrlEncodUTF8(app_id), UrlEncodUTF8(name), this.Format, m_encodedSessionID);
        }

        private String CreateIndexSearchQuery(String text, String sort, Boolean reverse, Int32 start_index, Int32 page, params String[] fields)
        {
            String fieldsStr = CreateCommaFormat(fields);
            // reverse is written as True or False and the integers as plain decimals: text "a b",
            // sort "date", reverse true, start 0, page 20, fields {"x"} gives
            // text=a+b&sort=date&reverse=True&start_index=0&page=20&fields=x&session_id=...
            return String.Format("text={0}&sort={1}&reverse={2}&start_index={3}&page={4}&fields={5}&session_id={6}", UrlEncodUTF8(text), UrlEncodUTF8(sort), reverse, start_index, page, UrlEncodUTF8(fieldsStr), m_encodedSessionID);
        }

        /// <summary>
        /// Joins with single commas and no trailing separator. A null element appends nothing,
        /// which leaves two adjacent commas.
        /// </summary>
        private String CreateCommaFormat(String[] values)
        {
            StringBuilder bld = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0)
                {
                    bld.Append(',');
                }
                bld.Append(values[i]);
            }
            return bld.ToString();
        }

        /// <summary>
        /// HttpUtility encodes spaces as + and writes escapes with lowercase hex digits.
        /// </summary>
        private String UrlEncodUTF8(String value)
        {
            return System.Web.HttpUtility.UrlEncode(value,Encoding.UTF8);
        }
    }
}
