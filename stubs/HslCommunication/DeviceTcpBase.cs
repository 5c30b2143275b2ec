// 替身：代替 HslCommunication 程序包（此处的包源未提供），只与 stubs/PlcSimulator 通讯，不连接真实PLC。
// 每次读写是发给PLC替身的一行请求和它回答的一行：
// "R <区域> <偏移> <字节数>" 回答 "OK <十六进制字节>"；"W <区域> <偏移> <十六进制字节>" 回答 "OK"；无法处理时回答 "ERR <原因>"。
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace HslCommunication.Core
{
    public static class HslHelper
    {
        public static void ThreadSleep(int milliseconds) => Thread.Sleep(milliseconds);
    }
}

namespace HslCommunication.Core.Net
{
    /// <summary>
    /// 以太网PLC设备的基类：地址由各设备类换算为区域、字节偏移和位，数据按小端存放
    /// </summary>
    public abstract class DeviceTcpBase : IDisposable
    {
        private TcpClient _client;
        private StreamReader _reader;
        private StreamWriter _writer;

        public string IpAddress { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// 地址换算为区域、字节偏移和位
        /// </summary>
        protected abstract (string Area, int Offset, int Bit) ParseAddress(string address);

        /// <summary>
        /// 拆分 "M10.3"、"D100" 或 "100" 形式的地址：区域字母（没有时使用 area）、数字和位
        /// </summary>
        protected static (string Area, int Offset, int Bit) SplitAddress(string address, string area)
        {
            string letters = new string(address.TakeWhile(char.IsLetter).ToArray());
            string[] parts = address[letters.Length..].Split('.');
            return (letters.Length > 0 ? letters : area, int.Parse(parts[0]), parts.Length > 1 ? int.Parse(parts[1]) : 0);
        }

        /// <summary>
        /// 按字寻址的地址：一个字两个字节
        /// </summary>
        protected static (string Area, int Offset, int Bit) ParseWordAddress(string address, string area)
        {
            var (name, number, bit) = SplitAddress(address, area);
            return (name, number * 2, bit);
        }

        public OperateResult ConnectServer()
        {
            try
            {
                ConnectClose();
                _client = new TcpClient(IpAddress, Port);
                _reader = new StreamReader(_client.GetStream());
                _writer = new StreamWriter(_client.GetStream()) { AutoFlush = true };
                return OperateResult.CreateSuccessResult();
            }
            catch (Exception ex)
            {
                return new OperateResult(ex.Message);
            }
        }

        public OperateResult ConnectClose()
        {
            _client?.Close();
            _client = null;
            return OperateResult.CreateSuccessResult();
        }

        public void Dispose() => ConnectClose();

        public IPStatus IpAddressPing()
        {
            using Ping ping = new Ping();
            return ping.Send(IpAddress).Status;
        }

        protected static OperateResult<TOut> Then<TIn, TOut>(OperateResult<TIn> result, Func<TIn, TOut> convert)
            => result.IsSuccess ? OperateResult.CreateSuccessResult(convert(result.Content)) : OperateResult.CreateFailedResult<TOut>(result);

        /// <summary>
        /// 换算地址后执行一次请求，任何错误都作为失败的结果返回
        /// </summary>
        private OperateResult<T> Run<T>(string address, Func<string, int, int, OperateResult<T>> action)
        {
            try
            {
                var (area, offset, bit) = ParseAddress(address);
                return action(area, offset, bit);
            }
            catch (Exception ex)
            {
                return new OperateResult<T>(ex.Message);
            }
        }

        private OperateResult<string> Request(string line)
        {
            if (_client == null)
            {
                return new OperateResult<string>("PLC未连接");
            }
            // No lock or timeout here: concurrent calls can interleave their lines, and ReadLine
            // waits without limit. The library, by contrast, serializes requests and applies its
            // receive timeout.
            _writer.WriteLine(line);
            string answer = _reader.ReadLine();
            if (answer == null)
            {
                return new OperateResult<string>("PLC连接已断开");
            }
            return answer.StartsWith("OK") ? OperateResult.CreateSuccessResult(answer[2..].Trim()) : new OperateResult<string>(answer);
        }

        private OperateResult<byte[]> ReadRaw(string area, int offset, int count)
            => Then(Request($"R {area} {offset} {count}"), Convert.FromHexString);

        private OperateResult<string> WriteRaw(string area, int offset, byte[] data)
            => Request($"W {area} {offset} {Convert.ToHexString(data)}");

        private static string ToText(byte[] bytes)
        {
            int end = Array.IndexOf(bytes, (byte)0);
            return Encoding.UTF8.GetString(bytes, 0, end < 0 ? bytes.Length : end);
        }

        public OperateResult<byte[]> Read(string address, ushort length)
            => Run(address, (area, offset, bit) => ReadRaw(area, offset, length));

        public OperateResult<byte> ReadByte(string address) => Then(Read(address, 1), bytes => bytes[0]);

        /// <summary>
        /// Values keep the machine's byte order in this stub. The library converts through each
        /// device's own byte transform instead.
        /// </summary>
        private OperateResult<T[]> ReadValues<T>(string address, ushort length) where T : unmanaged
            => Then(Read(address, (ushort)(length * Unsafe.SizeOf<T>())), bytes => MemoryMarshal.Cast<byte, T>(bytes).ToArray());

        private OperateResult<T> ReadValue<T>(string address) where T : unmanaged
            => Then(ReadValues<T>(address, 1), values => values[0]);

        public OperateResult<short> ReadInt16(string address) => ReadValue<short>(address);

        public OperateResult<short[]> ReadInt16(string address, ushort length) => ReadValues<short>(address, length);

        public OperateResult<ushort> ReadUInt16(string address) => ReadValue<ushort>(address);

        public OperateResult<ushort[]> ReadUInt16(string address, ushort length) => ReadValues<ushort>(address, length);

        public OperateResult<int> ReadInt32(string address) => ReadValue<int>(address);

        public OperateResult<int[]> ReadInt32(string address, ushort length) => ReadValues<int>(address, length);

        public OperateResult<uint> ReadUInt32(string address) => ReadValue<uint>(address);

        public OperateResult<uint[]> ReadUInt32(string address, ushort length) => ReadValues<uint>(address, length);

        public OperateResult<float> ReadFloat(string address) => ReadValue<float>(address);

        public OperateResult<float[]> ReadFloat(string address, ushort length) => ReadValues<float>(address, length);

        public OperateResult<double> ReadDouble(string address) => ReadValue<double>(address);

        public OperateResult<double[]> ReadDouble(string address, ushort length) => ReadValues<double>(address, length);

        public OperateResult<bool> ReadBool(string address) => Then(ReadBool(address, 1), values => values[0]);

        /// <summary>
        /// 从地址的位开始，逐位读取
        /// </summary>
        public OperateResult<bool[]> ReadBool(string address, ushort length)
            => Run(address, (area, offset, bit) => Then(ReadRaw(area, offset, (bit + length + 7) / 8),
                bytes => Enumerable.Range(bit, length).Select(i => (bytes[i / 8] >> (i % 8) & 1) == 1).ToArray()));

        /// <summary>
        /// 读取到第一个0字节为止
        /// </summary>
        public virtual OperateResult<string> ReadString(string address)
            => Run(address, (area, offset, bit) =>
            {
                List<byte> bytes = new List<byte>();
                while (!bytes.Contains(0))
                {
                    OperateResult<byte[]> read = ReadRaw(area, offset + bytes.Count, 64);
                    if (!read.IsSuccess)
                    {
                        return OperateResult.CreateFailedResult<string>(read);
                    }
                    bytes.AddRange(read.Content);
                }
                return OperateResult.CreateSuccessResult(ToText(bytes.ToArray()));
            });

        /// <summary>
        /// 读取 length 个字节，到第一个0字节为止；length 为0时读取到0字节为止
        /// </summary>
        public OperateResult<string> ReadString(string address, ushort length)
            => length == 0 ? ReadString(address) : Then(Read(address, length), ToText);

        public OperateResult Write(string address, byte[] values)
            => Run(address, (area, offset, bit) => WriteRaw(area, offset, values));

        /// <summary>
        /// The same as for reads: bytes go out in machine order, with no per-device byte transform
        /// as in the library.
        /// </summary>
        private OperateResult WriteValues<T>(string address, T[] values) where T : unmanaged
            => Write(address, MemoryMarshal.AsBytes(values.AsSpan()).ToArray());

        /// <summary>
        /// 从地址的位开始，逐位写入
        /// </summary>
        public OperateResult Write(string address, bool[] values)
            => Run(address, (area, offset, bit) =>
            {
                OperateResult<byte[]> read = ReadRaw(area, offset, (bit + values.Length + 7) / 8);
                if (!read.IsSuccess)
                {
                    return OperateResult.CreateFailedResult<string>(read);
                }
                for (int i = 0; i < values.Length; i++)
                {
                    int index = bit + i;
                    read.Content[index / 8] = (byte)(values[i] ? read.Content[index / 8] | 1 << index % 8 : read.Content[index / 8] & ~(1 << index % 8));
                }
                return WriteRaw(area, offset, read.Content);
            });

        public OperateResult Write(string address, short[] values) => WriteValues(address, values);

        public OperateResult Write(string address, ushort[] values) => WriteValues(address, values);

        public OperateResult Write(string address, int[] values) => WriteValues(address, values);

        public OperateResult Write(string address, uint[] values) => WriteValues(address, values);

        public OperateResult Write(string address, float[] values) => WriteValues(address, values);

        public OperateResult Write(string address, double[] values) => WriteValues(address, values);

        public OperateResult Write(string address, short value) => Write(address, new[] { value });

        public OperateResult Write(string address, ushort value) => Write(address, new[] { value });

        public OperateResult Write(string address, int value) => Write(address, new[] { value });

        public OperateResult Write(string address, uint value) => Write(address, new[] { value });

        public OperateResult Write(string address, float value) => Write(address, new[] { value });

        public OperateResult Write(string address, bool value) => Write(address, new[] { value });

        public OperateResult Write(string address, byte value) => Write(address, new[] { value });

        /// <summary>
        /// 写入字符串的字节和一个0字节
        /// </summary>
        public OperateResult Write(string address, string value) => Write(address, Encoding.UTF8.GetBytes(value + "\0"));

        /// <summary>
        /// 每隔 readInterval 毫秒读取一次，直到等于 value；waitTimeout 大于0时超时返回失败
        /// </summary>
        private OperateResult<TimeSpan> WaitFor<T>(Func<OperateResult<T>> read, T value, int readInterval, int waitTimeout)
        {
            DateTime start = DateTime.Now;
            while (true)
            {
                OperateResult<T> result = read();
                if (!result.IsSuccess)
                {
                    return OperateResult.CreateFailedResult<TimeSpan>(result);
                }
                if (result.Content.Equals(value))
                {
                    return OperateResult.CreateSuccessResult(DateTime.Now - start);
                }
                if (waitTimeout > 0 && (DateTime.Now - start).TotalMilliseconds > waitTimeout)
                {
                    return new OperateResult<TimeSpan>(StringResources.Language.CheckDataTimeout + waitTimeout);
                }
                HslHelper.ThreadSleep(readInterval);
            }
        }

        public OperateResult<TimeSpan> Wait(string address, short waitValue, int readInterval, int waitTimeout)
            => WaitFor(() => ReadInt16(address), waitValue, readInterval, waitTimeout);

        public OperateResult<TimeSpan> Wait(string address, ushort waitValue, int readInterval, int waitTimeout)
            => WaitFor(() => ReadUInt16(address), waitValue, readInterval, waitTimeout);

        public OperateResult<TimeSpan> Wait(string address, int waitValue, int readInterval, int waitTimeout)
            => WaitFor(() => ReadInt32(address), waitValue, readInterval, waitTimeout);

        public OperateResult<TimeSpan> Wait(string address, uint waitValue, int readInterval, int waitTimeout)
            => WaitFor(() => ReadUInt32(address), waitValue, readInterval, waitTimeout);

        /// <summary>
        /// 读取 T 的 ReadCount 个字节并交给 ParseSource
        /// </summary>
        public OperateResult<T> ReadCustomer<T>(string address) where T : IDataTransfer, new()
        {
            T value = new T();
            return Then(Read(address, value.ReadCount), bytes =>
            {
                value.ParseSource(bytes);
                return value;
            });
        }

        public OperateResult WriteCustomer<T>(string address, T value) where T : IDataTransfer, new() => Write(address, value.ToSource());
    }
}
