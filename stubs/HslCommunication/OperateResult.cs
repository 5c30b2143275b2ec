// 替身：代替 HslCommunication 程序包（此处的包源未提供），只与 stubs/PlcSimulator 通讯，不连接真实PLC。
namespace HslCommunication
{
    /// <summary>
    /// 操作结果
    /// </summary>
    public class OperateResult
    {
        public OperateResult() { }

        /// <summary>
        /// 失败的结果
        /// </summary>
        /// <param name="msg">错误信息</param>
        public OperateResult(string msg) => Message = msg;

        public bool IsSuccess { get; set; }

        public string Message { get; set; } = "";

        public static OperateResult CreateSuccessResult() => new OperateResult { IsSuccess = true, Message = "成功" };

        public static OperateResult<T> CreateSuccessResult<T>(T value) => new OperateResult<T> { IsSuccess = true, Message = "成功", Content = value };

        /// <summary>
        /// 复制另一个结果的失败信息
        /// </summary>
        public static OperateResult<T> CreateFailedResult<T>(OperateResult result) => new OperateResult<T>(result.Message);
    }

    /// <summary>
    /// 带内容的操作结果
    /// </summary>
    public class OperateResult<T> : OperateResult
    {
        public OperateResult() { }

        public OperateResult(string msg) : base(msg) { }

        public T Content { get; set; }
    }

    /// <summary>
    /// 自定义结构体数据与字节之间的转换
    /// </summary>
    public interface IDataTransfer
    {
        /// <summary>
        /// 读取的字节长度
        /// </summary>
        ushort ReadCount { get; }

        void ParseSource(byte[] Content);

        byte[] ToSource();
    }

    /// <summary>
    /// 文字资源
    /// </summary>
    public static class StringResources
    {
        public static Language Language { get; } = new Language();
    }

    public class Language
    {
        public string CheckDataTimeout => "等待检查数据时，超时：";
    }
}
