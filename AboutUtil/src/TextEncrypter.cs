/*
 * Turns a string into Base64 text and back with Rijndael, using the RijndaelManaged defaults of a
 * 256-bit key, a 128-bit block, CBC mode and PKCS7 padding. Key and IV are both derived from a
 * password with Rfc2898DeriveBytes. Each public method either takes a password or falls back to
 * the shared constant, and both directions go through GenerateKeyFromPassword. A given password
 * therefore always rebuilds the same key and IV, which is what lets DecryptString undo
 * EncryptString with nothing stored but the Base64 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AboutUtil
{
    /// <summary>
    /// 文字列を暗号化/復号化するメソッド
    /// </summary>
    public class TextEncrypter
    {
        /// <summary>
        /// 暗号化/複合化に使用する共通パスワード
        /// </summary>
        private const string COMMON_PASSWORD = "<COMMON_PASSWORD>";

        /// <summary>
        /// 文字列を暗号化する
        /// </summary>
        /// <param name="sourceString">暗号化する文字列</param>
        /// <returns>暗号化された文字列</returns>
        public static string EncryptString(string sourceString)
        {
            // 共通パスワードで暗号化する
            return EncryptString(sourceString, COMMON_PASSWORD);
        }

        /// <summary>
        /// 文字列を暗号化する
        /// </summary>
        /// <param name="sourceString">暗号化する文字列</param>
        /// <param name="password">暗号化に使用するパスワード</param>
        /// <returns>暗号化された文字列</returns>
        public static string EncryptString(string sourceString, string password)
        {
            //空文字は処理しない
            if (string.IsNullOrEmpty(sourceString))
            {
                // Null and empty both map to an empty string, and DecryptString does the same, so
                // an empty input survives a round trip while null comes back as empty.
                return string.Empty;
            }

            //RijndaelManagedオブジェクトを作成
            System.Security.Cryptography.RijndaelManaged rijndael =
                new System.Security.Cryptography.RijndaelManaged();

            //パスワードから共有キーと初期化ベクタを作成
            byte[] key, iv;
            // Sizes are passed in bits from the algorithm object; with the defaults this asks for
            // a 256-bit key and a 128-bit IV, that is 32 and 16 bytes.
            GenerateKeyFromPassword(
                password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);
            rijndael.Key = key;
            // Both must be set before CreateEncryptor, which takes the current Key and IV. The
            // ciphertext is the UTF-8 length rounded up to the next multiple of 16, plus a whole
            // block when it already is one: 5 bytes become 16 (24 Base64 characters), and 16 bytes
            // become 32 (44 characters).
            rijndael.IV = iv;

            //文字列をバイト型配列に変換する
            byte[] strBytes = System.Text.Encoding.UTF8.GetBytes(sourceString);

            //対称暗号化オブジェクトの作成
            System.Security.Cryptography.ICryptoTransform encryptor =
                rijndael.CreateEncryptor();
            //バイト型配列を暗号化する
            byte[] encBytes = encryptor.TransformFinalBlock(strBytes, 0, strBytes.Length);
            //リソースを解放する
            encryptor.Dispose();

            //バイト型配列を文字列に変換して返す
            return Convert.ToBase64String(encBytes);
        }

        /// <summary>
        /// 暗号化された文字列を復号化する
        /// </summary>
        /// <param name="sourceString">暗号化された文字列</param>
        /// <returns>復号化された文字列</returns>
        /// <remarks>暗号化と異なるパスワードを指定すると、
        /// 復号化に失敗する</remarks>
        public static string DecryptString(string sourceString)
        {
            // 共通パスワードで復号化する
            return DecryptString(sourceString, COMMON_PASSWORD);
        }

        /// <summary>
        /// 暗号化された文字列を復号化する
        /// </summary>
        /// <param name="sourceString">暗号化された文字列</param>
        /// <param name="password">暗号化に使用するパスワード</param>
        /// <returns>復号化された文字列</returns>
        /// <remarks>暗号化と異なるパスワードを指定すると、
        /// 復号化に失敗する</remarks>
        public static string DecryptString(string sourceString, string password)
        {
            //空文字は処理しない
            if (string.IsNullOrEmpty(sourceString))
            {
                // Mirrors the empty check in EncryptString; a non-empty input that is not valid
                // Base64 makes FromBase64String throw FormatException before any decryption.
                return string.Empty;
            }

            //RijndaelManagedオブジェクトを作成
            using (System.Security.Cryptography.RijndaelManaged rijndael =
                new System.Security.Cryptography.RijndaelManaged())
            {

                //パスワードから共有キーと初期化ベクタを作成
                byte[] key, iv;
                // Needs the same password as the encrypting call, because only the same password
                // rebuilds the exact key and IV; any other password yields different bytes and
                // decryption fails as noted below.
                GenerateKeyFromPassword(
                    password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);
                rijndael.Key = key;
                rijndael.IV = iv;

                //文字列をバイト型配列に戻す
                byte[] strBytes = System.Convert.FromBase64String(sourceString);

                //対称暗号化オブジェクトの作成
                using (System.Security.Cryptography.ICryptoTransform decryptor =
                    rijndael.CreateDecryptor())
                {
                    //バイト型配列を復号化する
                    //復号化に失敗すると例外CryptographicExceptionが発生
                    byte[] decBytes = decryptor.TransformFinalBlock(
                        strBytes, 0, strBytes.Length);

                    //バイト型配列を文字列に戻して返す
                    return System.Text.Encoding.UTF8.GetString(decBytes);
                }
            }
        }

        /// <summary>
        /// パスワードから共有キーと初期化ベクタを生成する
        /// </summary>
        /// <param name="password">基になるパスワード</param>
        /// <param name="keySize">共有キーのサイズ（ビット）</param>
        /// <param name="key">作成された共有キー</param>
        /// <param name="blockSize">初期化ベクタのサイズ（ビット）</param>
        /// <param name="iv">作成された初期化ベクタ</param>
        private static void GenerateKeyFromPassword(string password, int keySize, 
            out byte[] key, int blockSize, out byte[] iv)
        {
            //パスワードから共有キーと初期化ベクタを作成する
            //saltを決める（最低8バイト）
            byte[] salt = System.Text.Encoding.UTF8.GetBytes("<ENCRYPTION_SALT>");
            //Rfc2898DeriveBytesオブジェクトを作成する
            using (Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, salt))
            {
                //反復処理回数を指定する デフォルトで1000回
                deriveBytes.IterationCount = 1000;

                //共有キーと初期化ベクタを生成する
                key = deriveBytes.GetBytes(keySize / 8);
                // GetBytes continues the same derived stream, so the IV is the 16 bytes that
                // follow the 32 key bytes, not a repeat of them; swapping these two calls would
                // change both values and make existing ciphertext undecryptable.
                iv = deriveBytes.GetBytes(blockSize / 8);
            }
        }
    }
}
