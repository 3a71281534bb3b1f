/*
 * Writes one record to SugarCRM and reports each failure to the index manager's status monitor
 * before throwing. SetEntry can first prepare the entry to be created under a known id, reviving a
 * record the server marks as deleted. It then calls SetEntry on the session, sets relationships
 * from the returned id, and uploads each in-memory binary with the call chosen by its source field
 * type. GetDocFromDictionary turns the entry fields into a document for the monitor.
 * SetFileDataException tells callers whether an upload failed for lack of memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using AboutUtil;
using AboutPlugin;
using AboutIndexManager;

namespace AboutSugarCrm
{
    public class SugarCrmWriterErrorStrict : SugarCrmWriter
    {
        public SugarCrmWriterErrorStrict(SimpleIndexManager indexManager, bool create) : base(indexManager, create)
        {
        }

        /// <summary>
        /// Stores every value as text, with null becoming an empty string, so the monitor receives
        /// each entry field even when it is unset.
        /// </summary>
        private IAboutDocument GetDocFromDictionary(Dictionary<string, object> entryList)
        {
            CommonInternalDocument doc = new CommonInternalDocument();
            foreach (KeyValuePair<string, object> value in entryList)
            {
                doc.Add(new CommonInternalField(value.Key, value.Value == null ? string.Empty : value.Value.ToString()));
            }
            return doc;
        }

        protected override string SetEntry(SugarCrmIndexManager indexManager, Dictionary<string, object> entryList, string id, List<Dictionary<string, SugarCrmWriter.RelationshipIds>> relationshipList, List<IAboutBinaryFile> binaries)
        {
            SugarCrmIndexManager m = this.m_indexManager as SugarCrmIndexManager;
            // The monitor is optional. A manager that is not an IAboutStatusSource, or one with no
            // monitor loaded, still logs and throws, but reports nothing.
            IAboutStatusSource statusSource = this.m_indexManager as IAboutStatusSource;
            IAboutStatusMonitor monitor = null;
            if (statusSource != null)
            {
                monitor = statusSource.StatusMonitor;
            }
            // Runs only when NewWithId is on, an id is known from the argument or the entry's id
            // field, and the caller has not already set new_with_id. An id argument takes
            // precedence over the field.
            if (m.Settings.NewWithId)
            {
                if (!string.IsNullOrEmpty(id) || entryList.ContainsKey("id"))
                {
                    if (!entryList.ContainsKey("new_with_id"))
                    {
                        if (string.IsNullOrEmpty(id))
                        {
                            object idvalue = entryList["id"];
                            if (idvalue != null) id = idvalue.ToString();
                        }
                        // Only the deleted field is fetched. A returned record with the same id
                        // means the id already exists; otherwise new_with_id is added so the
                        // server creates the record under this id.
                        SugarCrmEntry entry = indexManager.SugarCrmSession.GetEntry(indexManager.Settings.Module, id, new string[] { "deleted" }, null);
                        if (entry != null && entry.Id == id)
                        {
                            //  倉庫側で削除状態のままなのですが、連携を止めているため倉庫側でセットで削除
                            //  その後連携の再開だったした場合、削除状態から復活はしない仕様のため
                            //  今回は倉庫で削除されているものでも復活させます。
                            Dictionary<string, object> fileds = entry.Fields;
                            // When deleted is "1", the outgoing entry gets deleted set to 0. A
                            // value already in the entry is overwritten with the integer 0 rather
                            // than the string "0".
                            if (fileds != null && fileds.ContainsKey("deleted") && Convert.ToString(entry.Get("deleted")) == "1")
                            {
                                if (!entryList.ContainsKey("deleted"))
                                {
                                    entryList.Add("deleted", "0");
                                }
                                else
                                {
                                    entryList["deleted"] = 0;
                                }
                            }
                        }
                        else
                        {
                            entryList.Add("new_with_id", "true");
                        }
                    }
                }
            }

            SugarCrmSetEntryResponse response = indexManager.SugarCrmSession.SetEntry(indexManager.Settings.Module, entryList, id);
            // A response without an Id counts as failure. The entry's fields are reported under
            // the record-registration step, and then the same message is thrown.
            if (string.IsNullOrEmpty(response.Id))
            {
                string message = "レコードを登録することができません。 " + response.ErrorDescription;
                LogWriter.Write(LogLevel.Error, message, string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                if (monitor != null) monitor.UpdateStatus(GetDocFromDictionary(entryList), "レコード登録", message, -1, null);
                throw new Exception(message);
            }
            this.SetRelationShips(indexManager, response, relationshipList);

            // Binaries are uploaded after the record and its relationships exist. Only a binary
            // whose stream is a MemoryStream and that is also a field is uploaded; others are
            // skipped without notice.
            foreach (IAboutBinaryFile binary in binaries)
            {

                //  ここのタイミングで添付ファイルを登録しておかないと
                //  文書のidがわからず登録に失敗するので添付ファイルを登録しておく
                MemoryStream stream = binary.GetInputStream() as MemoryStream;
                if (stream != null)
                {
                    // Closing first does no harm, because MemoryStream.ToArray still returns the
                    // contents after Close.
                    stream.Close();
                    IAboutField field = binary as IAboutField;
                    if (field != null)
                    {
                        SugarCrmBaseResponse fileResponse = null;
                        DocumentField df = indexManager.GetSourceField(field.Name);
                        // The field's Type chooses the upload call. A field with no source
                        // definition, no type, or a type other than Document, Scan or Image
                        // uploads nothing.
                        if (df != null && !string.IsNullOrEmpty(df.Type))
                        {
                            try
                            {
                                switch (df.Type)
                                {
                                    case "Document":
                                        fileResponse = indexManager.SugarCrmSession.SetDocumentRevision(response.Id, binary.FileName, stream.ToArray(), "1");
                                        break;
                                    case "Scan":
                                        fileResponse = indexManager.SugarCrmSession.SetScanData(response.Id, binary.FileName, stream.ToArray(), "1", "set_scandata");
                                        break;
                                    case "Image":
                                        fileResponse = indexManager.SugarCrmSession.SetBusinesscardImage(response.Id, binary.FileName, stream.ToArray(), "1");
                                        break;
                                }
                            }
                            catch (OutOfMemoryException outofmemoryException)
                            {
                                LogWriter.WriteException("依頼データの転送エラーが発生しました。登録に必要なメモリが不足しています。", outofmemoryException, string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                                if (monitor != null) monitor.UpdateStatus(GetDocFromDictionary(entryList), "添付ファイル登録", "登録に必要なメモリが不足しています。", -1, outofmemoryException);
                                throw new SetFileDataException("登録に必要なメモリが不足しています。", true);
                            }
                            catch (Exception exception)
                            {
                                LogWriter.WriteException("依頼データの転送エラーが発生しました。", exception, string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                                if (monitor != null) monitor.UpdateStatus(GetDocFromDictionary(entryList), "添付ファイル登録", exception.Message, -1, exception);
                                throw new SetFileDataException(exception.Message, false);
                            }
                            // A null fileResponse, which occurs when no type matched, passes. A
                            // nonzero ErrorNumber is reported and thrown the same way as an
                            // exception.
                            if (fileResponse != null && fileResponse.ErrorNumber != 0)
                            {
                                LogWriter.Write(LogLevel.Error, "依頼データの転送エラーが発生しました。" + fileResponse.Error, string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                                if (monitor != null) monitor.UpdateStatus(GetDocFromDictionary(entryList), "添付ファイル登録", fileResponse.Error, -1, null);
                                throw new SetFileDataException(fileResponse.Error, false);
                            }
                        }
                    }
                }
            }
            return response.Id;
        }
    }
    /// <summary>
    /// Raised only for attachment upload failures. CauseOutOfMemory is true only when the failure
    /// was an OutOfMemoryException.
    /// </summary>
    public class SetFileDataException : Exception
    {
        public bool CauseOutOfMemory { get; set;}
        public SetFileDataException(string msg, bool outofMemory) : base(msg) 
        {
            CauseOutOfMemory = outofMemory;
        }
    }
}
