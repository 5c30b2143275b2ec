// 替身：代替 HslCommunication 程序包（此处的包源未提供），只与 stubs/PlcSimulator 通讯，不连接真实PLC。
// 各设备类只有 src/ 用到的成员，以及各自的地址换算。
using System.Text.RegularExpressions;
using HslCommunication.Core.Net;

namespace HslCommunication.Profinet.Siemens
{
    public enum SiemensPLCS
    {
        S1200
    }

    /// <summary>
    /// 西门子S7：按字节寻址，DB1.10 为区域 DB1 偏移 10，M10 为区域 M 偏移 10，DB1.0.3 与 M10.3 指第3位
    /// </summary>
    public class SiemensS7Net : DeviceTcpBase
    {
        public SiemensS7Net(SiemensPLCS siemens) { }

        public bool SetPlcCpuType { get; set; }

        protected override (string Area, int Offset, int Bit) ParseAddress(string address)
        {
            if (!address.StartsWith("DB"))
            {
                return SplitAddress(address, null);
            }
            int dot = address.IndexOf('.');
            return SplitAddress(address[(dot + 1)..], address[..dot]);
        }

        /// <summary>
        /// 另支持 "地址.string[n]"：n 个字节的字符串；"地址.int8[n]"：n 个字节的十六进制文本
        /// </summary>
        public override OperateResult<string> ReadString(string address)
        {
            Match match = Regex.Match(address, @"^(.+)\.(string|int8)\[(\d+)\]$");
            if (!match.Success)
            {
                return base.ReadString(address);
            }
            ushort length = ushort.Parse(match.Groups[3].Value);
            if (match.Groups[2].Value == "string")
            {
                return ReadString(match.Groups[1].Value, length);
            }
            return Then(Read(match.Groups[1].Value, length), Convert.ToHexString);
        }
    }
}

namespace HslCommunication.Profinet.AllenBradley
{
    /// <summary>
    /// 罗克韦尔：按标签寻址，整个地址为区域
    /// </summary>
    public class AllenBradleyNet : DeviceTcpBase
    {
        public byte Slot { get; set; }

        protected override (string Area, int Offset, int Bit) ParseAddress(string address) => (address, 0, 0);
    }
}

namespace HslCommunication.Profinet.Melsec
{
    /// <summary>
    /// 三菱CIP：按标签寻址，整个地址为区域
    /// </summary>
    public class MelsecCipNet : DeviceTcpBase
    {
        protected override (string Area, int Offset, int Bit) ParseAddress(string address) => (address, 0, 0);
    }

    /// <summary>
    /// 三菱A1E：按字寻址，D100 为区域 D 偏移 200
    /// </summary>
    public class MelsecA1ENet : DeviceTcpBase
    {
        protected override (string Area, int Offset, int Bit) ParseAddress(string address) => ParseWordAddress(address, "D");
    }
}

namespace HslCommunication.ModBus
{
    /// <summary>
    /// ModbusTcp：按字寻址，100 为保持寄存器区偏移 200
    /// </summary>
    public class ModbusTcpNet : DeviceTcpBase
    {
        public ModbusTcpNet(string ipAddress, int port)
        {
            IpAddress = ipAddress;
            Port = port;
        }

        protected override (string Area, int Offset, int Bit) ParseAddress(string address) => ParseWordAddress(address, "HR");
    }
}

namespace HslCommunication.Profinet.Inovance
{
    /// <summary>
    /// 汇川：按字寻址，D100 为区域 D 偏移 200
    /// </summary>
    public class InovanceTcpNet : DeviceTcpBase
    {
        public InovanceTcpNet(string ipAddress, int port, byte station)
        {
            IpAddress = ipAddress;
            Port = port;
        }

        protected override (string Area, int Offset, int Bit) ParseAddress(string address) => ParseWordAddress(address, "D");
    }
}
