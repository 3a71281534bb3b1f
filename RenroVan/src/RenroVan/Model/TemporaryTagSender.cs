/*
 * Registers locally created temporary tags on the server and rewrites a card's tag_ids selection
 * to use the ids the server returns. SendAndModifyIds parses the current selection into a set,
 * sends top-level tags before child tags through SendSingleTag, and writes the updated set back.
 * SendSingleTag and CreatePostData read the user id and the set that SendAndModifyIds stores in
 * fields, so they only work inside that call. BcOutsideConfig must be assigned before use.
 */
using AboutHotProfile.Util;
using Hammock.TransferTool.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using RenroVan.ViewModel;

namespace RenroVan.Model
{
    /// <summary>
    /// 仮タグ送信機
    /// </summary>
    internal class TemporaryTagSender : ITemporaryTagSender
    {
        /// <summary>
        /// _userId and _selectedTagIds are reset by each SendAndModifyIds call and read by the
        /// per-tag helpers.
        /// </summary>
        long _userId;
        Uri _postAddress;
        HashSet<long> _selectedTagIds;

        /// <summary>
        /// BC外部連携の設定
        /// </summary>
        public BcOutsideConfig BcOutsideConfig { get; set; }

        /// <summary>
        /// ログイントークン取得機
        /// </summary>
        public ILoginTokenGetter LoginTokenGetter { get; set; }

        /// <summary>
        /// ポストアドレス作成機
        /// </summary>
        public PostAddressCreator PostAddressCreator { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TemporaryTagSender()
        {
            PostAddressCreator = new PostAddressCreator
            {
                ApiVersion = "v1"
            };
            LoginTokenGetter = new LoginTokenGetter();
        }

        /// <summary>
        /// 指定のユーザーを持ち主とした仮タグのレスポンスを受けてTempタグの上書きを行う
        /// </summary>
        /// <param name="userId">所有者ユーザーId</param>
        /// <param name="temporaryTags">仮タグ群</param>
        /// <param name="businessCardAdditionalDataList">タグ選択の格納先</param>
        public void SendAndModifyIds(long userId, TemporaryTags temporaryTags, BusinessCardAdditionalDataListCustom businessCardAdditionalDataList)
        {
            // Checked first, so a missing config throws even when there are no tags to send.
            if (BcOutsideConfig == null)
            {
                throw new InvalidOperationException("BcOutsideConfig can not be null.");
            }

            // Nothing is sent when there are no temporary tags, no tag_ids entry or a blank
            // selection, and the tags are not cleared in that case.
            if (!temporaryTags.Any())
            {
                return;
            }

            var tagIdsData = businessCardAdditionalDataList.Data.FirstOrDefault(t => t.Name == "tag_ids");
            if (tagIdsData == null)
            {
                return;
            }

            var tagIdsValue = tagIdsData.Text;
            if (string.IsNullOrWhiteSpace(tagIdsValue))
            {
                return;
            }

            _userId = userId;
            // ここでは文字列を分割しただけなので選択状態にない仮タグも含んでいる可能性がある
            _selectedTagIds = new HashSet<long>();
            var values = tagIdsValue.Split(',');
            foreach (var tag in values)
            {
                // long.Parse throws FormatException on a non-numeric piece, before anything is
                // sent.
                _selectedTagIds.Add(long.Parse(tag));
            }

            // 親から先に送信するために親だけを送信する
            var topLevelTags = temporaryTags.Where(t => t.Parent == null);
            // Parents go first so that when a child is posted, its Parent.Id already holds the
            // server id used for parent_tag_id.
            foreach (var topLevelTag in topLevelTags)
            {
                SendSingleTag(topLevelTag);
            }

            // 子を送信
            var childTags = temporaryTags.Where(t => t.Parent != null);
            foreach (var childTag in childTags)
            {
                SendSingleTag(childTag);
            }

            // Text and Value both receive the rewritten list, and the temporary tags are cleared
            // so a later call does not create them again. If any send throws, none of this
            // happens, but tags already sent stay created on the server.
            tagIdsData.Text = string.Join(",", _selectedTagIds);
            tagIdsData.Value = tagIdsData.Text;
            temporaryTags.Clear();
        }

        private void SendSingleTag(TagViewModel tempTag)
        {
            var postData = CreatePostData(_userId, tempTag);
            var response = HotProfileRestClient.Post<CreateTagResponse>(BcOutsideConfig.Server, "business_cards/tags/set_entry", postData);
            ValidateResponse(response);
            // The temporary id leaves the selection, and the server id joins it only if the tag is
            // selected. With selection 10,900 and temporary tag 900 returned as 55, the result is
            // 10,55, or just 10 when the tag is unselected.
            _selectedTagIds.Remove(tempTag.Id);
            tempTag.Id = response.Id.Value;
            if (tempTag.IsSelected)
            {
                _selectedTagIds.Add(tempTag.Id);
            }
        }

        private void ValidateResponse(CreateTagResponse response)
        {
            // A response with no error object, no message list or an empty list counts as success;
            // any message makes the send fail with all messages joined by newlines.
            if ((response.Errors == null) || (response.Errors.Messages == null))
            {
                return;
            }

            if (response.Errors.Messages.Length == 0)
            {
                return;
            }

            throw new InvalidOperationException(string.Join(Environment.NewLine, response.Errors.Messages));
        }

        private IEnumerable<UriParameter> CreatePostData(long userId, TagViewModel tempTag)
        {
            // A fresh login is made for every tag sent.
            var token = LoginTokenGetter.DoLogin(BcOutsideConfig);
            // Tags use code 2 unless their share type is private, which uses 3.
            var bcTagCode = 2; // public
            if (tempTag.ShareType == ShareType.Private)
            {
                bcTagCode = 3;
            }

            var result = new List<UriParameter>
            {
                new UriParameter
                {
                    Name = "company_code",
                    Value = BcOutsideConfig.CompanyCode
                },
                new UriParameter
                {
                    Name = "code",
                    Value = BcOutsideConfig.User
                },
                new UriParameter
                {
                    Name = "user_token",
                    Value = token.UserToken
                },
                new UriParameter
                {
                    Name = "name",
                    Value = tempTag.Name
                },
                new UriParameter
                {
                    Name = "tag_code",
                    Value = bcTagCode.ToString()
                },
                new UriParameter
                {
                    Name = "user_id",
                    Value = userId.ToString()
                }
            };

            // parent_tag_id is sent only for child tags.
            if (tempTag.Parent != null)
            {
                result.Add(new UriParameter
                {
                    Name = "parent_tag_id",
                    Value = tempTag.Parent.Id.ToString()
                });
            }

            return result;
        }
    }
}
