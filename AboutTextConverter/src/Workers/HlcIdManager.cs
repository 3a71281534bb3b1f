/*
 * Turns a base string into a stable ID by hashing its UTF-8 bytes with MD5 and passing the hex
 * digest to HlcIdDataManager, which the constructor creates and loads. Disposing clears the data
 * manager's list and the MD5 provider.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using AboutPlugin;

namespace AboutTextConverter.Workers
{
    public class HlcIdManager : IDisposable
    {
        private readonly HlcIdDataManager m_dataManager;
        private readonly MD5CryptoServiceProvider m_md5Provider;

        public HlcIdManager( HlcIdConverterSettings settings, IAboutConfigManager configManager )
        {
            this.m_md5Provider = new MD5CryptoServiceProvider();
            this.m_dataManager = new HlcIdDataManager( configManager, settings );
            this.m_dataManager.Load();
        }

        public string GetOrCreateId(string baseString)
        {
            var hash = CreateHashCode(baseString);
            return m_dataManager.GetOrCreateId(hash);
        }

        #region Dispose
        public void Dispose()
        {
            this.m_dataManager.Dispose();
            if(this.m_md5Provider != null)
            {
                this.m_md5Provider.Clear();
            }
        }

        #endregion Dispose

        #region private methods
        private string CreateHashCode(string baseStr)
        {
            // Null or empty input hashes to the empty string, so all such inputs share a single
            // ID.
            if(string.IsNullOrEmpty(baseStr)) return string.Empty;
            var bytes = System.Text.Encoding.UTF8.GetBytes(baseStr);
            var hash = this.m_md5Provider.ComputeHash(bytes);

            var sb = new StringBuilder();
            foreach (var b in hash)
            {
                // Each byte becomes two lowercase hex digits, giving a 32-character key from the
                // 16-byte MD5 digest.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
        #endregion private methods
    }
}
