namespace IxdeNex
{
    /// <summary>
    /// 通信信息
    /// </summary>
    public class CommunicationInfoMessage
    {
        /// <summary>
        /// 写入数据
        /// </summary>
        public const string WriteData = "数据写入，地址：【{0}】，写入的数据：【{1}】";

        /// <summary>
        /// 写入后读取
        /// </summary>
        public const string WriteAfterRead = "数据写入后读取，地址：【{0}】，读取的数据：【{1}】";

        /// <summary>
        /// 写入后读取校验成功
        /// </summary>
        public const string WriteAndReadCheckSuccess = "数据写入后读取校验成功，地址：【{0}】，写入的数据：【{1}】，读取的数据：【{2}】";


        /// <summary>
        /// 连接成功
        /// </summary>
        public const string ConnectSuccess = "PLC连接成功，IP：【{0}】，Port：【{1}】";
    }
}
