/*
 * Moves scanner output files into a CanonScanner/Images folder under the working directory and
 * renames each one by card number and side. The resulting front/back pairs are kept in a shared
 * collection. Move reads an index from each file name. MoveFileItem turns that index into a card
 * number through CaluculateMeihiNumber and moves the file, and Move merges sides that share a
 * number. The Delete overloads remove files and pairs again, either all of them or those matched
 * to given documents. Each change to the collection runs under its SyncRoot, which is also the
 * lock the collection's own methods take.
 */
using AboutPlugin;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace RenroVan.Model.CanonScanner
{
    public class CanonScanImageManager
    {
        private static CanonScanImageManager _current;

        public static CanonScanImageManager Current
        {
            get
            {
                // Created on first access and reused after that, so all callers share one
                // collection and one numbering sequence.
                return _current ?? (_current = new CanonScanImageManager());
            }
        }

        /// <summary>
        /// Holds every pair moved so far; its highest Number is the base that new card numbers are
        /// added to.
        /// </summary>
        public SynchronizedCollection<CanonScanImage> CanonScanImages { get; } = new SynchronizedCollection<CanonScanImage>();

        /// <summary>
        /// 管理している検索結果を削除する
        /// </summary>
        public void Delete()
        {
            lock (CanonScanImages.SyncRoot)
            {
                // Only top-level files of the images folder are deleted; a failure is logged and
                // the loop goes on, and the collection is cleared afterwards either way.
                foreach (var fi in GetImagesDirectoryInfo().GetFiles())
                {
                    try
                    {
                        fi.Delete();
                    }
                    catch(Exception ex)
                    {
                        AboutUtil.LogWriter.WriteException($"ファイル削除: path = {fi.FullName}", ex, AboutUtil.Helpers.GetMethodFullName(MethodBase.GetCurrentMethod()));
                    }
                }
                CanonScanImages.Clear();
            }
        }

        /// <summary>
        /// <see cref="CanonScanImages"/>から指定の"<paramref name="documents"/>"を削除する。
        /// </summary>
        /// <param name="documents"></param>
        public void Delete(List<IAboutDocument> documents)
        {
            lock (CanonScanImages.SyncRoot)
            {
                foreach (var doc in documents)
                {
                    // A document matches a pair only if its field values contain the full path of
                    // every side the pair has; a missing side is not required.
                    var filePaths = doc.Fields?.Select(i => i.Value);
                    // Documents whose Fields are null or empty are skipped, so they never match a
                    // pair.
                    if (filePaths == null || filePaths.Count() == 0)
                    {
                        continue;
                    }
                    var item = CanonScanImages.FirstOrDefault(i => (i.Front == null || filePaths.Contains(i.Front.FullName)) && (i.Back == null || filePaths.Contains(i.Back.FullName)));
                    if (item != null)
                    {
                        // If deleting a file throws, the exception leaves the method before
                        // Remove, so the pair stays in the collection and later documents are not
                        // processed.
                        item.Delete();
                        CanonScanImages.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// スキャナが読み込んだファイルを専用のフォルダ(CanonScaner/Images)へ移動する。
        /// </summary>
        public IEnumerable<CanonScanImage> Move(IEnumerable<FileInfo> scanFiles, string imageIdxPattern)
        {
            lock (CanonScanImages.SyncRoot)
            {
                var result = new List<CanonScanImage>();
                foreach (var file in scanFiles)
                {
                    CanonScanImage data;

                    // Files whose names do not match the pattern are skipped and left in place;
                    // the matched text must convert to an integer or Convert.ToInt32 throws.
                    var match = Regex.Match(file.Name, imageIdxPattern);
                    if (match.Success)
                    {
                        data = MoveFileItem(file, Convert.ToInt32(match.Value));
                        // A front and a back that map to the same number are merged into one
                        // entry; with no earlier pairs, indexes 1 and 2 both give card 1.
                        var item = result.Find(i => i.Number == data.Number);
                        if (item != null)
                        {
                            if (data.Front != null)
                            {
                                item.Front = data.Front;
                            }
                            if (data.Back != null)
                            {
                                item.Back = data.Back;
                            }
                        }
                        else
                        {
                            result.Add(data);
                        }
                    }
                }

                // Pairs join the collection only after the loop, so every file in this call is
                // offset by the same earlier maximum.
                foreach (var x in result)
                {
                    CanonScanImages.Add(x);
                }
                return result;
            }
        }

        /// <summary>
        /// フォルダ内の名刺スキャンファイルを名刺単位になるよう番号計算して移動
        /// </summary>
        /// <remarks>
        /// スキャナー側の設定、製品の属性情報に依存するところが大きい。
        /// 思考停止により、スキャナ側の問題が解消されたら、スキャナ側の設定で対応を完全に移行する必要あり。
        /// 現状は、読み取りはファイル単位、登録は名刺単位での対応が必要とのことなので、
        /// 仕様変更が発生した場合、修正が必要になる。
        /// </remarks>
        public CanonScanImage MoveFileItem(FileInfo sourceFile, int imageIdx)
        {
            var (isFront, number) = CaluculateMeihiNumber(imageIdx);
            var sideNm = isFront ? "front" : "back";
            // With no earlier pairs, index 3 becomes card 2, front side, so a .jpg source is named
            // image0002_front.jpg; D4 pads to four digits.
            var fileNm = $"image{number:D4}_{sideNm}{sourceFile.Extension}";

            var scanImage = new FileInfo(Path.Combine(GetImagesDirectoryInfo().FullName, fileNm));
            sourceFile.MoveTo(scanImage.FullName);

            var item = new CanonScanImage
            {
                Number = number,
            };

            if (isFront)
            {
                item.Front = scanImage;
            }
            else
            {
                item.Back = scanImage;
            }
            return item;
        }

        /// <summary>
        /// Odd indexes are fronts and even indexes are backs, two files per card: index 1 or 2
        /// gives card 1, and 3 or 4 gives card 2. The highest Number already held is then added, so
        /// with a maximum of 5, index 1 becomes card 6.
        /// </summary>
        public (bool isFront, int number) CaluculateMeihiNumber(int imageIdx)
        {
            var isFront = false;
            var evenIndex = imageIdx;
            if (imageIdx % 2 != 0)
            {
                evenIndex = imageIdx + 1;
                isFront = true;
            }
            var meishiNum = evenIndex / 2;

            if (CanonScanImages.Any())
            {
                meishiNum += CanonScanImages.Max(i => i.Number);
            }
            return (isFront, meishiNum);
        }

        /// <summary>
        /// データを格納するフォルダの取得
        /// </summary>
        static DirectoryInfo GetImagesDirectoryInfo()
        {
            // Resolves against the current working directory, not the executable's folder, and
            // creates the folder when it is missing, so callers always get an existing directory.
            var processPath = Directory.GetCurrentDirectory();
            var imagePath = Path.Combine(processPath, "CanonScanner", "Images");
            var imageDi = new DirectoryInfo(imagePath);
            if (imageDi.Exists == false)
            {
                imageDi.Create();
            }
            return imageDi;
        }
    }

    /// <summary>
    /// One scanned card: its number and its moved front and back files, either of which may be null
    /// when only that side was moved.
    /// </summary>
    public class CanonScanImage
    {
        public int Number { get; set; }
        public FileInfo Front { get; set; }
        public FileInfo Back { get; set; }

        public void Delete()
        {
            const string MESSAGE = "ファイル削除: path = {0}";
            // Front is deleted first; if that throws, the error is logged and rethrown and Back is
            // not touched. FileInfo.Delete on a missing file does nothing.
            try
            {
                Front?.Delete();
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException(string.Format(MESSAGE, Front?.FullName), ex, AboutUtil.Helpers.GetMethodFullName(MethodBase.GetCurrentMethod()));
                throw ex;
            }
            try
            {
                Back?.Delete();
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException(string.Format(MESSAGE, Back?.FullName), ex, AboutUtil.Helpers.GetMethodFullName(MethodBase.GetCurrentMethod()));
                throw ex;
            }
        }
    }
}
