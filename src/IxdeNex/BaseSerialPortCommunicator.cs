using HslCommunication;
using HslCommunication.LogNet;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace IxdeNex
{
    /// <summary>
    /// Serial-port counterpart; it does not derive from BaseCommunicator and has no typed reads or
    /// write verification.
    /// </summary>
    public abstract class BaseSerialPortCommunicator:IDisposable
    {
        public abstract ILogNet LogNet { get; }
        public abstract string Name { get; }

        public abstract bool IsConnected { get; }

        public abstract int ReadCount { get; }

        /// <summary>
        /// 是否读取至结束
        /// </summary>
        public abstract bool IsReadToEnd { get; }

        /// <summary>
        /// 串口
        /// </summary>
        public abstract SerialPort SerialPort { get; set; }

        /// <summary>
        /// 连接PLC
        /// </summary>
        /// <returns></returns>
        public abstract bool Connect();


        /// <summary>
        /// 断开PLC连接
        /// </summary>
        /// <returns></returns>
        public abstract bool Disconnect();



        /// <summary>
        /// 串口号
        /// </summary>
        public abstract string SerialPortName { get; }



        /// <summary>
        /// 缓存
        /// </summary>
        public abstract List<byte> Buffers { get; }

        /// <summary>
        /// Takes the encoding explicitly, since buffered bytes carry none.
        /// </summary>
        public abstract string ToString(Encoding encoding);

        public abstract void Write(byte[] data);

        public abstract void Write(string data);

        public abstract void Write(string data, string endStr);

        public abstract void Dispose();
    }
}
