using System;

namespace IxdeNex
{
    /// <summary>
    /// 表示数据的长度
    /// </summary>
    /// <remarks>
    /// 构建自定义数据传输对象的时候需要标记数据的字节长度
    /// </remarks>
    [AttributeUsage(AttributeTargets.Property)]
    public class DataLengthAttribute : Attribute
    {
        #region Constructor
        /// <summary>
        /// 实例化一个对象，并指定字节长度信息
        /// </summary>
        /// <param name="dataLength">指定的长度</param>
        public DataLengthAttribute(ushort dataLength)
            => DataLength = dataLength;
        #endregion

        #region Public Member
        /// <summary>
        /// 字节长度数据
        /// </summary>
        public ushort DataLength { get; set; }
        #endregion
    }
}
