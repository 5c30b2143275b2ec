namespace IxdeNex
{
    /// <summary>
    /// 通信错误类型
    /// </summary>
    public enum CommunicationErrorType
    {
        /// <summary>
        /// IP地址错误
        /// </summary>
        IpAddressError,

        /// <summary>
        /// 连接失败
        /// </summary>
        ConnectFailed,

        /// <summary>
        /// 连接错误
        /// </summary>
        ConnectError,

        /// <summary>
        /// 读取失败
        /// </summary>
        ReadFailed,

        /// <summary>
        /// 读取错误
        /// </summary>
        ReadError,

        /// <summary>
        /// 读取异常
        /// </summary>
        ReadException,

        /// <summary>
        /// 写入失败
        /// </summary>
        WriteFailed,

        /// <summary>
        /// 写入错误
        /// </summary>
        WriteError,

        /// <summary>
        /// 写入异常
        /// </summary>
        WriteException,

        /// <summary>
        /// 数据类型错误
        /// </summary>
        TypeError,

        /// <summary>
        /// 数据错误
        /// </summary>
        DataError,

        /// <summary>
        /// 异常
        /// </summary>
        Exception
    }
}
