/*
 * Declares an internal class whose only member is an empty constructor, so creating one has no
 * effect.
 */
using System.Drawing.Imaging;

namespace AboutUtil
{
    internal class LicenceLoader
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LicenceLoader()
        {

        }

        #endregion

    }
}
