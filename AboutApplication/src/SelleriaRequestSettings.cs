/*
 * Plain settings container for a request run. It holds a public key, request and response URLs, a
 * retry count, data and image directories, the target SugarCRM servers and the customers to
 * exclude. It stores values only and performs no validation.
 */
using AboutVerifier;
using System.Collections.Generic;

namespace AboutApplication
{
    public class SelleriaRequestSettings
    {
        public string PublicKey
        {
            get;
            set;
        }

        public string RequestUrl
        {
            get;
            set;
        }

        public string ResponseBaseUrl
        {
            get;
            set;
        }

        /// <summary>
        /// A plain int that stays 0 when never set; nothing here clamps it.
        /// </summary>
        public int RetryCount
        {
            get;
            set;
        }

        public string DataDirectoryBasePath
        {
            get;
            set;
        }

        public string ImageDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// 依頼対象 Sugarcrm 情報
        /// </summary>
        public List<SugarCrmServer> SugarCrmServers;

        /// <summary> 依頼対象外にする顧客のサービス名・顧客一意キーの一覧 </summary>
        public List<ExcludeCustomer> ExcludeCustomers
        {
            // Stays null when never set, because no empty list is created here.
            get;
            set;
        }
    }

    /// <summary> 依頼対象外にする顧客のサービス名・顧客一意キー </summary>
    public class ExcludeCustomer
    {
        /// <summary> サービス名 </summary>
        public string Service
        {
            // Together with ContractId, identifies one customer to exclude.
            get;
            set;
        }

        /// <summary> 契約ID </summary>
        public string ContractId
        {
            get;
            set;
        }

    }
}
