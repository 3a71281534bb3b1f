using System;

namespace AboutMediaDrive
{
    /// <summary>
    ///【名刺認識DLL】 返り値 属性
    /// </summary>
    public class LineNumberAttribute:Attribute
    {
        /// <summary>
        /// 【名刺認識DLL】 返り値行数
        /// </summary>
        public int LineNum { get; set; }
    }
}
