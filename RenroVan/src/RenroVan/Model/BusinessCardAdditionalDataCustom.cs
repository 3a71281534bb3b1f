/*
 * Additional-data item with an added Text property; TagSelector sets it to the same string as
 * Value.
 */
using HotProfile.MeishiCenter.Request.Data;

namespace RenroVan.Model
{
    public class BusinessCardAdditionalDataCustom : BusinessCardAdditionalData
    {
        /// <summary>
        /// Textだけ見たら、そのフィールドに入っている値をそのまま表示したいよという意図
        /// </summary>
        public string Text { get; set; }
    }
}
