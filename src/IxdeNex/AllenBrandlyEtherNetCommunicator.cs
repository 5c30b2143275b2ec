using HslCommunication;
using HslCommunication.LogNet;
using HslCommunication.Profinet.AllenBradley;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IxdeNex
{
    /// <summary>
    /// AllenBrandly PLC Ethernet通讯
    /// </summary>
    [Description("罗克韦尔(AB)EtherNet/IP(CIP)")]
    public class AllenBrandlyEtherNetCommunicator : BaseCommunicator
    {
        /// <summary>
        /// Null until Connect runs. Each Connect disposes the previous instance and assigns a new
        /// one. The ping loop stops once this reference no longer matches the instance it started
        /// with.
        /// </summary>
        private AllenBradleyNet plc;
        private string _ipAddress;
        private int _port;
        /// <summary>
        /// Written by Connect, Disconnect and the background ping loop. Whichever runs last decides
        /// what IsConnected reports.
        /// </summary>
        private bool _connected = false;
        private string _name;
        private ILogNet _logNet;
        public override ILogNet LogNet => _logNet;
        public override string Name => _name;
        public override bool IsConnected => _connected;


        /// <summary>
        /// 是否循环Ping通PLC
        /// </summary>
        private bool _isPing = true;


        /// <summary>
        /// 是否要进行写入后读取校验
        /// </summary>
        public override bool IsReadAfterWrite { get; set; } = true;


        /// <summary>
        /// AllenBrandly PLC Ethernet通讯
        /// </summary>
        /// <param name="name">唯一标识</param>
        /// <param name="ipAddress"></param>
        /// <param name="port">PLC使用的端口</param>
        public AllenBrandlyEtherNetCommunicator(string ipAddress, int port, string name)
        {
            // Each communicator logs to its own folder named after the name argument, below the
            // application base directory. Two instances with the same name therefore share one
            // folder.
            string logPath = $"{AppDomain.CurrentDomain.BaseDirectory}Log_PLCReadWrite\\{name}";

            // Created before the IP check so that a rejected address can still be logged. 10485760
            // is 10 × 1024 × 1024, the per-file size limit in bytes.
            _logNet = new LogNetFileSize(logPath, 10485760, 100);

            //判断IP是否合法
            if (!IPAddress.TryParse(ipAddress, out _))
            {
                // Uses the name argument because _name is not assigned yet, so Name would still
                // return null here.
                _logNet.WriteError(name, $"Ip地址错误，【{ipAddress}】");
                // Only literal IPv4 or IPv6 addresses pass TryParse. A host name is rejected here,
                // and no instance is created.
                throw new CommunicationException(string.Format(CommunicationExceptionMessage.IpAddressErrorException, ipAddress), CommunicationErrorType.IpAddressError);
            }
            _ipAddress = ipAddress;
            _port = port;
            _name = name;
        }



        /// <summary>
        /// 数据读取异常
        /// </summary>
        /// <param name="operateResult"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        /// <exception cref="CommunicationException"></exception>
        private object GetContent<T>(OperateResult<T> operateResult, string address)
        {
            // Every failure is logged once and rethrown as ReadFailed with the original as inner
            // exception, including the CommunicationExceptions thrown just below. Callers
            // therefore see one error type for read problems.
            try
            {
                if (!operateResult.IsSuccess)
                {
                    throw new CommunicationException(string.Format(CommunicationExceptionMessage.ReadFailedException, typeof(T).Name, address, operateResult.Message), CommunicationErrorType.ReadFailed);
                }
                T content = operateResult.Content;
                // Never true for value types; only reference results such as arrays and strings
                // can be null here.
                if (content == null)
                {
                    throw new CommunicationException(string.Format(CommunicationExceptionMessage.ReadDataIsNull, address), CommunicationErrorType.ReadFailed);
                }
                return content;
            }
            catch (Exception ex)
            {
                LogNet.WriteException(Name, ex.Message, ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.ReadFailed, null, ex);
            }

        }
        /// <summary>
        /// 数据写入结果判断
        /// </summary>
        /// <param name="operateResult"></param>
        /// <param name="address"></param>
        /// <param name="value"></param>
        /// <exception cref="CommunicationException"></exception>
        private bool GetResult<T>(OperateResult operateResult, string address, T value)
        {
            // Collects a trace of the written value and every verification read. The finally block
            // logs it on success and on failure.
            StringBuilder builder = new StringBuilder();
            try
            {
                builder.AppendLine(string.Format(CommunicationInfoMessage.WriteData, address, value));
                if (!operateResult.IsSuccess)
                {
                    throw new CommunicationException(string.Format(CommunicationExceptionMessage.WriteFailedException, typeof(T).Name, address, value, operateResult.Message), CommunicationErrorType.WriteFailed);
                }
                if (IsReadAfterWrite)
                {
                    object data = null;
                    // Up to five read-backs. After a mismatch the value is written again before
                    // the next read, so at most four rewrites happen.
                    for (int i = 0; i < 5; i++)
                    {
                        // Arrays are read back with their element type and length; anything else
                        // goes through Read<T>. Read returns an array only when length is above 1,
                        // so a one-element array comes back as a single value.
                        object content = value is Array array ? Read(address, Type.GetTypeCode(array.GetType().GetElementType()), (ushort)array.Length) : Read<T>(address);
                        builder.AppendLine(string.Format(CommunicationInfoMessage.WriteAfterRead, address, content));
                        data = content;
                        // StructuralEqualityComparer compares arrays element by element, so a
                        // fresh read-back array equals the written one when the contents match. A
                        // written int[] { 7 } read back as the int 7 is compared with its element
                        // 7.
                        if (System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(content, value is Array { Length: 1 } one ? one.GetValue(0) : value))
                        {
                            builder.AppendLine(string.Format(CommunicationInfoMessage.WriteAndReadCheckSuccess, address, value, content));
                            return true;
                        }
                        else
                        {
                            // No rewrite after the fifth read, since nothing would check it.
                            if (i < 4)
                            {
                                this.Write(address, value);
                            }
                        }
                    }
                    // The last read-back value goes into the failure text, and the whole trace
                    // becomes the exception message.
                    builder.AppendLine(string.Format(CommunicationExceptionMessage.WriteAndReadCheckFaild, address, value, data));
                    throw new CommunicationException(builder.ToString(), CommunicationErrorType.WriteFailed);
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Also catches the exceptions thrown above. Every failure reaches the caller as
                // WriteFailed, with the original inside.
                LogNet.WriteException(Name, ex.Message, ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.WriteFailed, null, ex);
            }
            finally
            {
                LogNet.WriteInfo(Name, builder.ToString());
            }

        }


        /// <summary>
        /// 写入
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private OperateResult Write(string address, object value)
        {
            // Dispatches on the runtime type of value, so a boxed value is written with its actual
            // type.
            try
            {
                var type = value.GetType();
                var code = Type.GetTypeCode(type);
                switch (code)
                {
                    case TypeCode.Int32:
                        return plc.Write(address, Convert.ToInt32(value));
                    case TypeCode.UInt32:
                        return plc.Write(address, Convert.ToUInt32(value));
                    case TypeCode.Int16:
                        return plc.Write(address, Convert.ToInt16(value));
                    case TypeCode.UInt16:
                        return plc.Write(address, Convert.ToUInt16(value));
                    case TypeCode.Single:
                        return plc.Write(address, Convert.ToSingle(value));
                    case TypeCode.Boolean:
                        return plc.Write(address, Convert.ToBoolean(value));
                    case TypeCode.Byte:
                        return plc.Write(address, Convert.ToByte(value));
                    case TypeCode.String:
                        return plc.Write(address, Convert.ToString(value));
                    case TypeCode.Char:
                        // A char goes out as its 16-bit code; for example, 'A' is written as 65.
                        return plc.Write(address, (ushort)Convert.ToChar(value));
                    // Arrays have TypeCode.Object and land here, where they are matched by element
                    // type. Scalars missing from the switch, such as double or long, match no test
                    // and end as TypeError.
                    default:
                        if (value is Int32[])
                        {
                            return plc.Write(address, value as int[]);
                        }
                        else if (value is UInt32[])
                        {
                            return plc.Write(address, value as uint[]);
                        }
                        else if (value is Int16[])
                        {
                            return plc.Write(address, value as short[]);
                        }
                        else if (value is UInt16[])
                        {
                            return plc.Write(address, value as ushort[]);
                        }
                        else if (value is Boolean[])
                        {
                            return plc.Write(address, value as bool[]);
                        }
                        else if (value is Single[])
                        {
                            return plc.Write(address, value as float[]);
                        }
                        else if (value is Double[])
                        {
                            return plc.Write(address, value as double[]);
                        }
                        else if (value is byte[])
                        {
                            return plc.Write(address, value as byte[]);
                        }
                        else
                        {
                            throw new CommunicationException(string.Format(CommunicationExceptionMessage.DataTypeErrorException, type.Name, address), CommunicationErrorType.TypeError);
                        }
                }
            }
            catch (CommunicationException cex)
            {
                throw new CommunicationException(cex.Message, cex.ErrorType);
            }
            catch (Exception ex)
            {
                throw new CommunicationException(string.Format(CommunicationExceptionMessage.DataTypeErrorException, address, value), CommunicationErrorType.TypeError, null, ex);
            }

        }

        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="address"></param>
        /// <param name="typeCode"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private object Read(string address, TypeCode typeCode, ushort length = 1)
        {
            // A length above 1 reads an array; 0 and 1 both read a single value.
            try
            {
                switch (typeCode)
                {
                    case TypeCode.Int32:
                        if (length > 1)
                        {
                            return GetContent<int[]>(plc.ReadInt32(address, length), address);
                        }
                        else
                        {
                            return GetContent<int>(plc.ReadInt32(address), address);
                        }
                    case TypeCode.UInt32:
                        if (length > 1)
                        {
                            return GetContent<uint[]>(plc.ReadUInt32(address, length), address);
                        }
                        else
                        {
                            return GetContent<uint>(plc.ReadUInt32(address), address);
                        }
                    case TypeCode.Int16:
                        if (length > 1)
                        {
                            return GetContent<short[]>(plc.ReadInt16(address, length), address);
                        }
                        else
                        {
                            return GetContent<short>(plc.ReadInt16(address), address);
                        }

                    case TypeCode.UInt16:
                        if (length > 1)
                        {
                            return GetContent<ushort[]>(plc.ReadUInt16(address, length), address);
                        }
                        else
                        {
                            return GetContent<ushort>(plc.ReadUInt16(address), address);
                        }

                    case TypeCode.Single:
                        if (length > 1)
                        {
                            return GetContent<float[]>(plc.ReadFloat(address, length), address);
                        }
                        else
                        {
                            return GetContent<float>(plc.ReadFloat(address), address);
                        }

                    case TypeCode.Double:
                        if (length > 1)
                        {
                            return GetContent<double[]>(plc.ReadDouble(address, length), address);
                        }
                        else
                        {
                            return GetContent<double>(plc.ReadDouble(address), address);
                        }

                    case TypeCode.Boolean:
                        if (length > 1)
                        {
                            return GetContent<bool[]>(plc.ReadBool(address, length), address);
                        }
                        else
                        {
                            return GetContent<bool>(plc.ReadBool(address), address);
                        }

                    case TypeCode.Byte:
                        if (length > 1)
                        {
                            return GetContent<byte[]>(plc.Read(address, length), address);
                        }
                        else
                        {
                            return GetContent<byte>(plc.ReadByte(address), address);
                        }

                    case TypeCode.String:
                        if (length > 1)
                        {
                            // For strings, length is passed to ReadString, and the result is still
                            // one string.
                            return GetContent<string>(plc.ReadString(address, length), address);
                        }
                        else
                        {
                            return GetContent<string>(plc.ReadString(address), address);
                        }
                    case TypeCode.Char:
                        if (length > 1)
                        {
                            // Each byte becomes the char with the same code; for example, 0x41
                            // becomes 'A'. Only codes 0 to 255 can result.
                            return Array.ConvertAll((byte[])GetContent<byte[]>(plc.Read(address, length), address), b => (char)b);
                        }
                        else
                        {
                            // GetContent returns a boxed byte, so it is unboxed to byte before the
                            // char conversion.
                            return (char)(byte)GetContent<byte>(plc.ReadByte(address), address);
                        }
                    // Types outside the cases above, such as long, sbyte or decimal, are rejected.
                    default:
                        throw new CommunicationException(string.Format(CommunicationExceptionMessage.DataTypeErrorException, typeCode.ToString(), address), CommunicationErrorType.TypeError);
                }
            }
            catch (CommunicationException cex)
            {
                throw new CommunicationException(cex.Message, cex.ErrorType);
            }
            catch (Exception ex)
            {
                throw new CommunicationException("读取数据异常,错误信息:" + ex.Message, CommunicationErrorType.ReadFailed, null, ex);
            }
        }


        /// <summary>
        /// Starts a background loop that pings the PLC host every 100 ms and sets _connected from
        /// the result. IsConnected therefore follows ICMP reachability, whether or not
        /// ConnectServer succeeded.
        /// </summary>
        private void Ping()
        {
            // Captures the current instance. When a later Connect replaces plc, this loop ends and
            // the new call starts its own.
            var client = plc;
            Task.Run(() =>
            {
                // Also ends about 100 ms after Disconnect or Dispose clears _isPing.
                while (_isPing && client == plc)
                {
                    try
                    {
                        IPStatus ipStatus = this.plc.IpAddressPing();
                        if (ipStatus == IPStatus.Success)
                        {
                            _connected = true;
                        }
                        else
                        {
                            _connected = false;
                        }
                    }
                    catch (Exception)
                    {
                        _connected = false;
                    }
                    finally
                    {
                        // Placed in finally so the loop also waits after an exception instead of
                        // spinning.
                        Thread.Sleep(100);
                    }

                }
            });

        }
        #region 继承方法

        /// <summary>
        /// 连接PLC
        /// </summary>
        /// <returns></returns>
        public override bool Connect()
        {
            try
            {
                // The previous instance is released before a new one is built, so repeated Connect
                // calls do not keep old connections open. Replacing it also ends the old ping
                // loop.
                this.plc?.Dispose();
                //使用TCP/IP方式连接PLC
                this.plc = new AllenBradleyNet()
                {
                    IpAddress = this._ipAddress,
                    Port = this._port,
                    Slot = 0
                };

                // A failed result is logged and returned as false; only exceptions become
                // ConnectFailed.
                OperateResult operateResult = plc.ConnectServer();
                _connected = operateResult.IsSuccess;
                if (_connected)
                {
                    LogNet.WriteInfo(Name, $"PLC连接成功，IP：【{_ipAddress}】，Port：【{_port}】");
                }
                else
                {
                    LogNet.WriteError(Name, $"PLC连接失败，IP：【{_ipAddress}】，Port：【{_port}】，错误信息：【{operateResult.Message}】");
                }

                // Ping starts even when the connection failed, so IsConnected can turn true once
                // the host answers.
                _isPing = true;
                Ping();
                return operateResult.IsSuccess;
            }
            catch (Exception ex)
            {
                LogNet.WriteException(Name, $"PLC连接失败，IP：【{_ipAddress}】，Port：【{_port}】，错误信息：【{ex.Message}】", ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.ConnectFailed, null, ex);
            }
        }


        /// <summary>
        /// 断开PLC连接
        /// </summary>
        /// <returns></returns>
        public override bool Disconnect()
        {
            // Returns false when Connect never ran or closing throws; no exception escapes.
            try
            {
                return plc != null ? plc.ConnectClose().IsSuccess : false;

            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Both flags clear even if closing fails. Stopping the ping loop keeps it from
                // setting _connected back to true.
                _connected = false;
                _isPing = false;
            }
        }


        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            // The ping loop is stopped first, so it cannot mark the device connected again while
            // disconnecting.
            _isPing = false;
            Disconnect();
            plc?.Dispose();
            GC.SuppressFinalize(this);
        }





        /// <summary>
        /// 自定义读取，每次只读取固定字节数，推荐使用
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="length">读取长度</param>
        /// <returns></returns>
        public override byte[] Read(string address, int length)
        {
            // length is cast to ushort, so values above 65535 wrap; for example, 65536 becomes 0.
            return (byte[])GetContent<byte[]>(plc.Read(address, (ushort)length), address);
        }

        /// <summary>
        /// 读取单个值类型数据
        /// </summary>
        /// <typeparam name="T">数据类型：遵循C#数据类型</typeparam>
        /// <param name="address">起始地址</param>
        /// <returns></returns>
        public override T Read<T>(string address)
        {
            // T must map to a type code Read handles; other types throw TypeError.
            return (T)Read(address, Type.GetTypeCode(typeof(T)), 1);
        }

        /// <summary>
        /// 读取多个值类型数据，注：字符串长度：等于length参数(数组不支持)
        /// </summary>
        /// <typeparam name="T">数据类型：遵循C#数据类型</typeparam>
        /// <param name="address">起始地址</param>
        /// <param name="length">读取长度</param>
        /// <returns></returns>
        public override T[] Read<T>(string address, ushort length)
        {
            // Length 0 or 1 yields a single value, and a string always comes back as one string.
            // Both are wrapped in a one-element array; for example, Read<string>(address, 10)
            // yields one string.
            object data = Read(address, Type.GetTypeCode(typeof(T)), length);
            return data as T[] ?? new[] { (T)data };
        }
        /// <summary>
        /// 以对象类型的结果读取值类型数据
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="dataType">西门子PLC字符类型</param>
        /// <returns></returns>
        public override object ReadAsObj(string address, string dataType)
        {
            // Type names are mapped through SiemensDBDataType, and exactly one value is read.
            return Read(address, (SiemensDBDataType.GetTypeCode(dataType)), 1);
        }

        /// <summary>
        /// 读取自定义结构体数据
        /// </summary>
        /// <typeparam name="T">类型,继承自IDataTransfer</typeparam>
        /// <param name="address">起始地址</param>
        /// <returns></returns>
        public override T ReadCustomer<T>(string address)
        {
            try
            {
                // GetContent already logs and wraps a failure; this catch logs and wraps it again,
                // so the cause sits two inner levels down.
                return (T)GetContent(this.plc.ReadCustomer<T>(address), address);
            }
            catch (Exception ex)
            {
                LogNet.WriteException(Name, $"【{Name}】PLC读取异常，地址：【{address}】，错误信息：【{ex.Message}】", ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.ReadFailed, null, ex);
            }
        }

        /// <summary>
        /// 等待指定 DB 块中的数据状态
        /// </summary>
        /// <typeparam name="T">地址值类型</typeparam>
        /// <param name="address">指定的地址</param>
        /// <param name="readInterval">读取数据的周期时间</param>
        /// <param name="waitTimeout">指定的超时时间</param>
        /// <param name="value">当前的值</param>
        /// <returns></returns>
        public override OperateResult<TimeSpan> Wait<T>(string address, int readInterval, int waitTimeout, T value)
        {
            // Byte is polled here; the other integer types use the driver's Wait. Any other struct
            // type ends in NotSupportedException.
            var code = Type.GetTypeCode(typeof(T));
            switch (code)
            {
                case TypeCode.Byte:
                    DateTime dateTime = DateTime.Now;
                    while (true)
                    {
                        OperateResult<byte> read = plc.ReadByte(address);
                        if (!read.IsSuccess)
                        {
                            return OperateResult.CreateFailedResult<TimeSpan>(read);
                        }

                        if (read.Content == Convert.ToByte(value))
                        {
                            TimeSpan timeSpan = DateTime.Now - dateTime;
                            return OperateResult.CreateSuccessResult<TimeSpan>(timeSpan);
                        }

                        // A waitTimeout of 0 or less waits until a match or a failed read. With
                        // readInterval 100 and waitTimeout 1000, about ten reads happen before the
                        // timeout.
                        if (waitTimeout > 0 && (DateTime.Now - dateTime).TotalMilliseconds > waitTimeout)
                        {
                            return new OperateResult<TimeSpan>(StringResources.Language.CheckDataTimeout + waitTimeout);
                        }

                        HslCommunication.Core.HslHelper.ThreadSleep(readInterval);
                    }
                case TypeCode.Int16:
                    return plc.Wait(address, Convert.ToInt16(value), readInterval, waitTimeout);
                case TypeCode.Int32:
                    return plc.Wait(address, Convert.ToInt32(value), readInterval, waitTimeout);
                case TypeCode.UInt16:
                    return plc.Wait(address, Convert.ToUInt16(value), readInterval, waitTimeout);
                case TypeCode.UInt32:
                    return plc.Wait(address, Convert.ToUInt32(value), readInterval, waitTimeout);
            }
            throw new NotSupportedException();
        }


        /// <summary>
        /// 自定义写数据,支持结构体等不定长数据
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="data">要写入的数据</param>
        /// <returns></returns>
        public override bool Write(string address, byte[] data)
        {
            try
            {
                // No read-back verification on this path. A failed driver result returns false;
                // only exceptions become WriteFailed.
                OperateResult operateResult = plc.Write(address, data);
                return operateResult.IsSuccess ? operateResult.IsSuccess : false;
            }
            catch (Exception ex)
            {
                throw new CommunicationException("写入数据异常,地址:【" + address + "】,错误信息: " + ex.Message, CommunicationErrorType.WriteFailed, null, ex);
            }

        }


        /// <summary>
        /// 写入单个值类型数据
        /// </summary>
        /// <typeparam name="T">数据类型：遵循C#数据类型</typeparam>
        /// <param name="address">起始地址</param>
        /// <param name="value">要写入的值</param>
        /// <returns></returns>
        public override bool Write<T>(string address, T value)
        {
            return GetResult<T>(Write(address, value), address, value);
        }


        /// <summary>
        /// 写入多个值类型数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="address"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public override bool Write<T>(string address, T[] values)
        {
            return GetResult<T[]>(Write(address, values), address, values);
        }



        /// <summary>
        /// 写入自定义结构体数据
        /// </summary>
        /// <typeparam name="T">类型,继承自IDataTransfer</typeparam>
        /// <param name="address">起始地址</param>
        /// <param name="value">要写入的值</param>
        /// <returns></returns>
        public override bool WriteCustomer<T>(string address, [NotNull] T value)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                // Written before anything is traced, so an exception here logs an empty trace.
                OperateResult operateResult = this.plc.WriteCustomer<T>(address, value);
                builder.AppendLine(string.Format(CommunicationInfoMessage.WriteData, address, JsonConvert.SerializeObject(value)));
                if (operateResult.IsSuccess)
                {
                    if (IsReadAfterWrite)
                    {
                        object data = null;
                        //写入校验读取5次
                        for (int i = 0; i < 5; i++)
                        {
                            // A failed read throws out of the loop at once; only a read with
                            // differing values leads to another attempt.
                            T content = ReadCustomer<T>(address);
                            builder.AppendLine(string.Format(CommunicationInfoMessage.WriteAfterRead, address, JsonConvert.SerializeObject(content)));
                            data = content;
                            // Every public property is compared, arrays element by element. A type
                            // without public properties never matches and fails after five passes.
                            PropertyInfo[] propertyInfos = typeof(T).GetProperties();
                            for (int j = 0; j < propertyInfos.Length; j++)
                            {
                                var value1 = propertyInfos[j].GetValue(value);
                                var value2 = propertyInfos[j].GetValue(content);
                                if (!System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(value1, value2))
                                {
                                    // The first differing property ends the comparison, and the
                                    // value is written again.
                                    break;
                                }
                                else
                                {
                                    builder.AppendLine(string.Format(CommunicationInfoMessage.WriteAndReadCheckSuccess, address, JsonConvert.SerializeObject(value), JsonConvert.SerializeObject(content)));
                                    if (j == propertyInfos.Length - 1)
                                    {
                                        return true;
                                    }
                                }
                            }
                            // The rewrite's result is ignored. Unlike GetResult, a rewrite also
                            // follows the fifth read.
                            this.plc.WriteCustomer<T>(address, value);
                        }
                        builder.AppendLine(string.Format(CommunicationExceptionMessage.WriteAndReadCheckFaild, address, JsonConvert.SerializeObject(value), JsonConvert.SerializeObject(data)));
                        throw new CommunicationException(string.Format(CommunicationExceptionMessage.WriteAndReadCheckFaild, address, JsonConvert.SerializeObject(value), JsonConvert.SerializeObject(data)), CommunicationErrorType.WriteFailed);
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    throw new CommunicationException(string.Format(CommunicationExceptionMessage.WriteFailedException, typeof(T).Name, address, JsonConvert.SerializeObject(value), operateResult.Message), CommunicationErrorType.WriteFailed);
                }
            }
            catch (Exception ex)
            {
                LogNet.WriteException(Name, ex.Message, ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.WriteFailed, null, ex);
            }
            finally
            {
                LogNet.WriteInfo(Name, builder.ToString());
            }

        }


        /// <summary>
        /// 以对象类型的结果写入值类型数据
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="dataType">西门子PLC字符类型</param>
        /// <returns></returns>
        public override bool WriteObj(string address, string dataType, object value)
        {
            // Matched case-insensitively. A null dataType throws NullReferenceException before any
            // conversion.
            bool result = false;
            switch (dataType.ToLower())
            {
                // "dint" is Int32, "dw" UInt32, "int" Int16 and "w" UInt16. For example, 40000
                // under "int" overflows short and is reported as TypeError.
                case "dint":
                    int dintValue = 0;
                    try
                    {
                        // Convert rounds non-integers to the nearest even value, so 2.5 becomes 2
                        // and 3.5 becomes 4. Strings are parsed with the current culture.
                        dintValue = Convert.ToInt32(value);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException(string.Format(CommunicationExceptionMessage.TypeConvertError, dataType, address, value, ex.Message), CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult<int>(Write(address, dintValue), address, dintValue);
                    break;
                case "dw":
                    UInt32 dwValue = 0;
                    try
                    {
                        dwValue = Convert.ToUInt32(value);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException(string.Format(CommunicationExceptionMessage.TypeConvertError, dataType, address, value, ex.Message), CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult<uint>(Write(address, dwValue), address, dwValue);
                    break;
                case "int":
                    short intValue = 0;
                    try
                    {
                        intValue = Convert.ToInt16(value);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException(string.Format(CommunicationExceptionMessage.TypeConvertError, dataType, address, value, ex.Message), CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult<short>(Write(address, intValue), address, intValue);
                    break;
                case "w":
                    ushort wordValue = 0;
                    try
                    {
                        wordValue = Convert.ToUInt16(value);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException(string.Format(CommunicationExceptionMessage.TypeConvertError, dataType, address, value, ex.Message), CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult<ushort>(Write(address, wordValue), address, wordValue);
                    break;
                case "float":
                    float floatValue = 0;
                    try
                    {
                        floatValue = Convert.ToSingle(value);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException(string.Format(CommunicationExceptionMessage.TypeConvertError, dataType, address, value, ex.Message), CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult<float>(Write(address, floatValue), address, floatValue);
                    break;
                case "bool":
                    bool boolValue = false;
                    try
                    {
                        // Nonzero numbers become true. Strings must be "True" or "False" in any
                        // case, so "1" throws FormatException.
                        boolValue = Convert.ToBoolean(value);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException(string.Format(CommunicationExceptionMessage.TypeConvertError, dataType, address, value, ex.Message), CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult<bool>(Write(address, boolValue), address, boolValue);
                    break;
                case "byte":
                    byte byteValue = 0;
                    try
                    {
                        byteValue = Convert.ToByte(value);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException(string.Format(CommunicationExceptionMessage.TypeConvertError, dataType, address, value, ex.Message), CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult<byte>(Write(address, byteValue), address, byteValue);
                    break;
                case "string":
                    string strValue = "";
                    try
                    {
                        strValue = value.ToString();
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException(string.Format(CommunicationExceptionMessage.TypeConvertError, dataType, address, value, ex.Message), CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult<string>(Write(address, strValue), address, strValue);
                    break;
                default:
                    throw new CommunicationException(string.Format(CommunicationExceptionMessage.DataTypeErrorException, dataType, address), CommunicationErrorType.TypeError);
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Runs only for instances never disposed, since Dispose suppresses finalization.
        /// </summary>
        ~AllenBrandlyEtherNetCommunicator()
        {
            Dispose();
        }
    }
}
