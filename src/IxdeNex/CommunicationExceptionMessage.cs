namespace IxdeNex
{
    /// <summary>
    /// 通信错误常见异常
    /// </summary>
    public class CommunicationExceptionMessage
    {
        /// <summary>
        /// IP地址错误异常
        /// </summary>
        public const string IpAddressErrorException = "Ip地址错误，【{0}】";

        /// <summary>
        /// 数据读取失败异常
        /// </summary>
        public const string ReadFailedException = "数据读取失败，数据类型：【{0}】，地址：【{1}】，错误信息：【{2}】";

        /// <summary>
        /// 数据写入失败异常
        /// </summary>
        public const string WriteFailedException = "数据写入失败，数据类型：【{0}】，地址：【{1}】，写入的数据：【{2}】，错误信息：【{3}】";

        /// <summary>
        /// 数据类型错误异常
        /// </summary>
        public const string DataTypeErrorException = "数据类型错误，未定义该PLC数据类型：【{0}】，地址：【{1}】";

        /// <summary>
        /// 数据写入后读取校验失败异常
        /// </summary>
        public const string WriteAndReadCheckFaild = "数据写入后读取校验失败，地址：【{0}】，写入的数据：【{1}】，读取的数据：【{2}】";


        /// <summary>
        /// 数据读取异常
        /// </summary>
        public const string ReadDataIsNull = "数据读取错误，未取到数据结果，地址：【{0}】";

        /// <summary>
        /// Placeholders are {0} IP, {1} port, {2} error text.
        /// </summary>
        public const string ConnectFaild = "PLC连接失败，IP：【{0}】，Port：【{1}】，错误信息：【{2}】";

        public const string ConnectException = "PLC连接异常，IP：【{0}】，Port：【{1}】，错误信息：【{2}】";

        /// <summary>
        /// Placeholders are {0} data type, {1} address, {2} value, {3} error text; arguments must
        /// follow this order.
        /// </summary>
        public const string TypeConvertError = "数据类型转换错误，数据类型：【{0}】，地址：【{1}】，写入的数据：【{2}】，错误信息：【{3}】";

    }
}
