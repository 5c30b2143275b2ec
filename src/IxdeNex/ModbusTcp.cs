using HslCommunication;
using HslCommunication.Core;
using HslCommunication.LogNet;
using HslCommunication.ModBus;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace IxdeNex
{
    /// <summary>
    /// TCP通讯方式
    /// </summary>
    [Description("ModbusTcp")]
    public class ModbusTcp : BaseCommunicator
    {
        /// <summary>
        /// plc对象
        /// </summary>
        private ModbusTcpNet plc;

        /// <summary>
        /// IP地址
        /// </summary>
        private string _ipAddress;

        /// <summary>
        /// 端口
        /// </summary>
        private int _port;

        /// <summary>
        /// 连接状态 true：连接成功 false：连接失败
        /// </summary>
        private bool _connected;

        /// <summary>
        /// Ping线程是否已经开启
        /// </summary>
        private bool _isPing = true;

        /// <summary>
        /// 连接状态
        /// </summary>
        public override bool IsConnected => _connected;

        /// <summary>
        /// 通讯机名称
        /// </summary>
        private string _name;

        /// <summary>
        /// 日志记录
        /// </summary>
        private ILogNet _logNet;

        /// <summary>
        /// 通讯机名称
        /// </summary>
        public override string Name => _name;

        /// <summary>
        /// 日志记录
        /// </summary>
        public override ILogNet LogNet => _logNet;

        /// <summary>
        /// 写入之后是否进行读取校验
        /// </summary>
        public override bool IsReadAfterWrite { get; set; } = true;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="ipAddress">IP地址</param>
        /// <param name="port">端口</param>
        public ModbusTcp(string ipAddress, int port, string name)
        {
            var logPath = AppDomain.CurrentDomain.BaseDirectory + "Log_PLCReadWrite\\" + name;
            _logNet = new LogNetFileSize(logPath, 10485760, 100);

            if (!System.Net.IPAddress.TryParse(ipAddress, out _))
            {
                _logNet.WriteError(name, $"Ip地址错误，【{ipAddress}】");
                throw new CommunicationException($"Ip地址错误，【{ipAddress}】", CommunicationErrorType.IpAddressError);
            }

            _ipAddress = ipAddress;
            _port = port;
            _name = name;
        }
        /// <summary>
        /// 获取内容
        /// </summary>
        /// <typeparam name="T">泛型参数</typeparam>
        /// <returns>内容</returns>
        private object GetContent<T>(OperateResult<T> operateResult, string address)
        {
            try
            {
                if (!operateResult.IsSuccess)
                {
                    throw new CommunicationException($"数据读取失败，数据类型：【{typeof(T).Name}】，地址：【{address}】，错误信息：【{operateResult.Message}】", CommunicationErrorType.ReadFailed);
                }

                T content = operateResult.Content;
                if (content == null)
                {
                    throw new CommunicationException($"数据读取错误，未取到数据结果，地址：【{address}】", CommunicationErrorType.ReadFailed);
                }

                return content;
            }
            catch (System.Exception ex)
            {
                LogNet.WriteException(Name, ex.Message, ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.ReadError, null, ex);
            }
        }

        /// <summary>
        /// 操作成功后，获取结果，true：代表写入成功
        /// </summary>
        /// <param name="operateResult">操作结果状态</param>
        ///  <param name="address">地址</param>
        ///  <param name="value">写入的数据</param>
        /// <returns>结果状态</returns>
        private bool GetResult<T>(OperateResult operateResult, string address, T value)
        {
            System.Text.StringBuilder logMessage = new System.Text.StringBuilder();
            try
            {
                logMessage.AppendLine($"数据写入，地址：【{address}】，写入的数据：【{value}】");
                if (!operateResult.IsSuccess)
                {
                    throw new CommunicationException($"数据写入失败，数据类型：【{typeof(T).Name}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{operateResult.Message}】", CommunicationErrorType.WriteFailed);
                }
                if (IsReadAfterWrite)
                {
                    object readAfterWrite = null;
                    for (int i = 0; i < 5; i++)
                    {
                        object readData = value is Array array ? this.Read(address, Type.GetTypeCode(array.GetType().GetElementType()), (ushort)array.Length) : this.Read<T>(address);
                        logMessage.AppendLine($"数据写入后读取，地址：【{address}】，读取的数据：【{readData}】");
                        readAfterWrite = readData;
                        if (System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(readData, value is Array { Length: 1 } one ? one.GetValue(0) : value))
                        {
                            logMessage.AppendLine($"数据写入后读取校验成功，地址：【{address}】，写入的数据：【{value}】，读取的数据：【{readData}】");
                            return true;
                        }
                        if (i < 4)
                        {
                            this.Write(address, value);
                        }
                    }
                    logMessage.AppendLine($"数据写入后读取校验失败，地址：【{address}】，写入的数据：【{value}】，读取的数据：【{readAfterWrite}】");
                    throw new CommunicationException(logMessage.ToString(), CommunicationErrorType.WriteFailed);
                }
                else
                {
                    return true;
                }

            }
            catch (System.Exception ex)
            {
                LogNet.WriteException(Name, ex.Message, ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.WriteError, null, ex);
            }
            finally
            {
                LogNet.WriteInfo(Name, logMessage.ToString());
            }

        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        private OperateResult Write(string address, object value)
        {
            try
            {
                Type type = value.GetType();
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Int32: return plc.Write(address, Convert.ToInt32(value));
                    case TypeCode.UInt32: return plc.Write(address, Convert.ToUInt32(value));
                    case TypeCode.Int16: return plc.Write(address, Convert.ToInt16(value));
                    case TypeCode.UInt16: return plc.Write(address, Convert.ToUInt16(value));
                    case TypeCode.Single: return plc.Write(address, Convert.ToSingle(value));
                    case TypeCode.Boolean: return plc.Write(address, Convert.ToBoolean(value));
                    case TypeCode.Byte: return plc.Write(address, Convert.ToInt16(Convert.ToByte(value)));
                    case TypeCode.String: return plc.Write(address, Convert.ToString(value));
                    case TypeCode.Char: return plc.Write(address, Convert.ToUInt16(Convert.ToChar(value)));
                    default:
                        {
                            if (value is Int32[])
                            {
                                return plc.Write(address, value as Int32[]);
                            }
                            if (value is UInt32[])
                            {
                                return plc.Write(address, value as UInt32[]);
                            }
                            if (value is Int16[])
                            {
                                return plc.Write(address, value as Int16[]);
                            }
                            if (value is UInt16[])
                            {
                                return plc.Write(address, value as UInt16[]);
                            }
                            if (value is Boolean[])
                            {
                                return plc.Write(address, value as Boolean[]);
                            }
                            if (value is Single[])
                            {
                                return plc.Write(address, value as Single[]);
                            }
                            if (value is Double[])
                            {
                                return plc.Write(address, value as Double[]);
                            }
                            if (value is Byte[])
                            {
                                return plc.Write(address, value as Byte[]);
                            }
                            break;
                        }
                }
                throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{type.Name}】，地址：【{address}】", CommunicationErrorType.TypeError);
            }
            catch (CommunicationException ce)
            {
                throw new CommunicationException(ce.Message, ce.ErrorType);
            }
            catch (Exception ex)
            {
                throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{address}】，地址：【{value}】", CommunicationErrorType.TypeError, null, ex);
            }
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="typeCode">数据类型</param>
        /// <returns>返回数据</returns>
        private object Read(string address, TypeCode typeCode, ushort length = 1)
        {
            try
            {
                switch (typeCode)
                {
                    case TypeCode.Int32:
                        if (length > 1)
                        {
                            return GetContent<Int32[]>(plc.ReadInt32(address, length), address);
                        }
                        else
                        {
                            return GetContent<Int32>(plc.ReadInt32(address), address);
                        }
                    case TypeCode.UInt32:
                        if (length > 1)
                        {
                            return GetContent<UInt32[]>(plc.ReadUInt32(address, length), address);
                        }
                        else
                        {
                            return GetContent<UInt32>(plc.ReadUInt32(address), address);
                        }
                    case TypeCode.Int16:
                        if (length > 1)
                        {
                            return GetContent<Int16[]>(plc.ReadInt16(address, length), address);
                        }
                        else
                        {
                            return GetContent<Int16>(plc.ReadInt16(address), address);
                        }
                    case TypeCode.UInt16:
                        if (length > 1)
                        {
                            return GetContent<UInt16[]>(plc.ReadUInt16(address, length), address);
                        }
                        else
                        {
                            return GetContent<UInt16>(plc.ReadUInt16(address), address);
                        }
                    case TypeCode.Single:
                        if (length > 1)
                        {
                            return GetContent<Single[]>(plc.ReadFloat(address, length), address);
                        }
                        else
                        {
                            return GetContent<Single>(plc.ReadFloat(address), address);
                        }
                    case TypeCode.Double: return length > 1 ? GetContent<Double[]>(plc.ReadDouble(address, length), address) : GetContent<Double>(plc.ReadDouble(address), address);
                    case TypeCode.Boolean:
                        if (length > 1)
                        {
                            return GetContent<bool[]>(plc.ReadBool(address, length), address);
                        }
                        else
                        {
                            return GetContent<bool>(plc.ReadBool(address), address);
                        }
                    case TypeCode.Byte: return length > 1 ? GetContent<byte[]>(plc.Read(address, length), address) : (byte)(Int16)GetContent<Int16>(plc.ReadInt16(address), address);
                    case TypeCode.String: return GetContent<String>(plc.ReadString(address, length > 1 ? length : (ushort)0), address);
                    case TypeCode.Char: return length > 1 ? Array.ConvertAll((UInt16[])GetContent<UInt16[]>(plc.ReadUInt16(address, length), address), u => (Char)u) : (Char)(UInt16)GetContent<UInt16>(plc.ReadUInt16(address), address);
                    default: throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{typeCode.ToString()}】，地址：【{address}】", CommunicationErrorType.TypeError);
                }
            }
            catch (CommunicationException ce)
            {
                throw new CommunicationException(ce.Message, ce.ErrorType);
            }
            catch (Exception ex)
            {
                throw new CommunicationException("读取数据异常,错误信息:" + ex.Message, CommunicationErrorType.ReadFailed, null, ex);
            }
        }
        /// <summary>
        /// Ping
        /// </summary>
        private void Ping()
        {
            var client = plc;
            Task.Run(() =>
            {
                while (_isPing && client == plc)
                {
                    try
                    {
                        if (plc.IpAddressPing() == IPStatus.Success)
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
                        Thread.Sleep(100);
                    }
                }
            });
        }
        /// <summary>
        /// 连接PLC
        /// </summary>
        /// <returns>true:连接成功，false:连接失败</returns>
        public override bool Connect()
        {
            try
            {
                plc?.Dispose();
                plc = new ModbusTcpNet(_ipAddress, _port);
                OperateResult result = plc.ConnectServer();
                _connected = result.IsSuccess;
                if (_connected)
                {
                    LogNet.WriteInfo(Name, $"PLC连接成功，IP：【{_ipAddress}】，Port：【{_port}】");
                }
                else
                {
                    LogNet.WriteError(Name, $"PLC连接失败，IP：【{_ipAddress}】，Port：【{_port}】，错误信息：【{result.Message}】");
                }
                _isPing = true;
                this.Ping();
                return result.IsSuccess;
            }
            catch (Exception ex)
            {
                LogNet.WriteException(Name, $"PLC连接失败，IP：【{_ipAddress}】，Port：【{_port}】，错误信息：【{ex.Message}】", ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.ConnectError, null, ex);
            }
        }

        /// <summary>
        /// 断开PLC
        /// </summary>
        /// <returns>true:断开成功，false:断开失败</returns>
        public override bool Disconnect()
        {
            try
            {
                if (plc != null)
                {
                    return plc.ConnectClose().IsSuccess;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                _connected = false;
                _isPing = false;
            }

        }

        public override void Dispose()
        {
            _isPing = false;
            Disconnect();
            plc?.Dispose();
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// 读取byte数据
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="length">长度</param>
        /// <returns></returns>
        public override byte[] Read(string address, int length)
        {
            return (byte[])GetContent<byte[]>(plc.Read(address, (ushort)length), address);
        }

        /// <summary>
        /// 读取单个数据
        /// </summary>
        /// <typeparam name="T">泛型参数</typeparam>
        /// <param name="address">地址</param>
        /// <returns>返回结果集</returns>
        public override T Read<T>(string address)
        {
            return (T)this.Read(address, Type.GetTypeCode(typeof(T)));
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <typeparam name="T">泛型参数</typeparam>
        /// <param name="address">地址</param>
        /// <param name="length">长度</param>
        /// <returns>返回结果集</returns>
        public override T[] Read<T>(string address, ushort length)
        {
            object data = this.Read(address, Type.GetTypeCode(typeof(T)), length);
            return data as T[] ?? new[] { (T)data };
        }

        /// <summary>
        /// 读取数据按照对象返回
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="dataType">数据类型</param>
        /// <returns>返回该对象</returns>
        public override object ReadAsObj(string address, string dataType)
        {
            return this.Read(address, SiemensDBDataType.GetTypeCode(dataType));
        }
        /// <summary>
        /// 读取自定义类型
        /// </summary>
        /// <typeparam name="T">泛型标识</typeparam>
        /// <param name="address">address</param>
        /// <returns>返回泛型实例</returns>
        public override T ReadCustomer<T>(string address)
        {
            throw new Exception("该方法暂不可用");
        }

        /// <summary>
        /// 等待某个地址的数据的值为期望的值
        /// </summary>
        /// <typeparam name="T">泛型</typeparam>
        /// <param name="address">地址</param>
        /// <param name="readInterval">读取间隔时间</param>
        /// <param name="waitTimeout">等待超时时间</param>
        /// <param name="value">结果</param>
        /// <returns>返回等待结果状态及耗时</returns>
        public override OperateResult<TimeSpan> Wait<T>(string address, int readInterval, int waitTimeout, T value)
        {
            TypeCode typeCode = Type.GetTypeCode(typeof(T));
            switch (typeCode)
            {
                case TypeCode.Byte:

                    DateTime start = DateTime.Now;
                    while (true)
                    {
                        OperateResult<Int16> read = plc.ReadInt16(address);
                        if (!read.IsSuccess)
                        {
                            return OperateResult.CreateFailedResult<TimeSpan>(read);
                        }

                        if ((byte)read.Content == Convert.ToByte(value))
                        {
                            return OperateResult.CreateSuccessResult<TimeSpan>(DateTime.Now - start);
                        }

                        if (waitTimeout > 0 && (DateTime.Now - start).TotalMilliseconds > waitTimeout)
                        {
                            return new OperateResult<TimeSpan>(StringResources.Language.CheckDataTimeout + waitTimeout);
                        }

                        HslHelper.ThreadSleep(readInterval);
                    }
                case TypeCode.Int16:
                    return plc.Wait(address, Convert.ToInt16(value), readInterval, waitTimeout);
                case TypeCode.Int32:
                    return plc.Wait(address, Convert.ToInt32(value), readInterval, waitTimeout);
                case TypeCode.UInt16:
                    return plc.Wait(address, Convert.ToUInt16(value), readInterval, waitTimeout);
                case TypeCode.UInt32:
                    return plc.Wait(address, Convert.ToUInt32(value), readInterval, waitTimeout);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// 写入基础类型（原始字节）
        /// </summary>
        /// <param name="address"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool Write(string address, byte[] data)
        {
            try
            {
                OperateResult result = plc.Write(address, data);
                return result.IsSuccess;
            }
            catch (Exception ex)
            {
                throw new CommunicationException($"写入数据异常,地址:【{address}】,错误信息: " + ex.Message, CommunicationErrorType.WriteError, null, ex);
            }
        }
        /// <summary>
        /// 写入基础类型
        /// </summary>
        /// <typeparam name="T">泛型表示</typeparam>
        /// <param name="address">指定地址</param>
        /// <param name="value">写入的数据</param>
        /// <returns>返回写入结果</returns>
        public override bool Write<T>(string address, T value)
        {
            OperateResult result = Write(address, (object)value);
            return GetResult(result, address, value);
        }

        /// <summary>
        /// 写入基础类型
        /// </summary>
        /// <typeparam name="T">泛型表示</typeparam>
        /// <param name="address">指定地址</param>
        /// <param name="values">写入的数据</param>
        /// <returns>返回写入结果</returns>
        public override bool Write<T>(string address, T[] values)
        {
            OperateResult result = Write(address, (object)values);
            return GetResult(result, address, values);
        }

        /// <summary>
        /// 写入自定义类型
        /// </summary>
        /// <typeparam name="T">泛型表示</typeparam>
        /// <param name="address">指定地址</param>
        /// <param name="value">值</param>
        /// <returns>返回写入结果</returns>
        public override bool WriteCustomer<T>(string address, [NotNull] T value)
        {
            throw new Exception("该方法暂不可用");
        }

        /// <summary>
        /// 按照对象写入
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="dataType">数据类型</param>
        /// <param name="value">值</param>
        /// <returns>返回写入结果</returns>
        public override bool WriteObj(string address, string dataType, object value)
        {
            bool result = false;

            switch (dataType.ToLower())
            {
                case "dint":
                    int intValue;
                    try
                    {
                        intValue = Convert.ToInt32(value);
                    }
                    catch (Exception exCovert)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{exCovert.Message}】", CommunicationErrorType.TypeError, null, exCovert);
                    }
                    OperateResult resultInt = Write(address, (object)intValue);
                    result = GetResult(resultInt, address, intValue);
                    break;
                case "dw":
                    uint uintValue;
                    try
                    {
                        uintValue = Convert.ToUInt32(value);
                    }
                    catch (Exception exCovert)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{exCovert.Message}】", CommunicationErrorType.TypeError, null, exCovert);
                    }
                    OperateResult resultUint = Write(address, (object)uintValue);
                    result = GetResult(resultUint, address, uintValue);
                    break;
                case "int":
                    short shortValue;
                    try
                    {
                        shortValue = Convert.ToInt16(value);
                    }
                    catch (Exception exCovert)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{exCovert.Message}】", CommunicationErrorType.TypeError, null, exCovert);
                    }
                    OperateResult resultShort = Write(address, (object)shortValue);
                    result = GetResult(resultShort, address, shortValue);
                    break;
                case "w":
                    ushort ushortValue;
                    try
                    {
                        ushortValue = Convert.ToUInt16(value);
                    }
                    catch (Exception exCovert)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{exCovert.Message}】", CommunicationErrorType.TypeError, null, exCovert);
                    }
                    OperateResult resultUshort = Write(address, (object)ushortValue);
                    result = GetResult(resultUshort, address, ushortValue);
                    break;
                case "float":
                    float floatValue;
                    try
                    {
                        floatValue = Convert.ToSingle(value);
                    }
                    catch (Exception exCovert)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{exCovert.Message}】", CommunicationErrorType.TypeError, null, exCovert);
                    }
                    OperateResult resultFloat = Write(address, (object)floatValue);
                    result = GetResult(resultFloat, address, floatValue);
                    break;
                case "bool":
                    bool boolValue;
                    try
                    {
                        boolValue = Convert.ToBoolean(value);
                    }
                    catch (Exception exCovert)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{exCovert.Message}】", CommunicationErrorType.TypeError, null, exCovert);
                    }
                    OperateResult resultBool = Write(address, (object)boolValue);
                    result = GetResult(resultBool, address, boolValue);
                    break;
                case "byte":
                    byte byteValue;
                    try
                    {
                        byteValue = Convert.ToByte(value);
                    }
                    catch (Exception exCovert)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{exCovert.Message}】", CommunicationErrorType.TypeError, null, exCovert);
                    }
                    OperateResult resultByte = Write(address, (object)byteValue);
                    result = GetResult(resultByte, address, byteValue);
                    break;
                case "string":
                    string stringValue;
                    try
                    {
                        stringValue = value.ToString();
                    }
                    catch (Exception exCovert)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{exCovert.Message}】", CommunicationErrorType.TypeError, null, exCovert);
                    }
                    OperateResult resultString = Write(address, (object)stringValue);
                    result = GetResult(resultString, address, stringValue);
                    break;
                case "char":
                    break;
                default:
                    throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{dataType}】，地址：【{address}】", CommunicationErrorType.TypeError);
            }
            return result;
        }

        ~ModbusTcp()
        {
            Dispose();
        }
    }
}
