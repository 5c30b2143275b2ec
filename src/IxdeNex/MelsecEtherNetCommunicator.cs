/*
 * Wraps an HslCommunication MelsecCipNet client as a BaseCommunicator for one PLC. It adds file
 * logging, a background ping loop that tracks connection state, and optional read-back checking of
 * writes. Typed reads map the requested CLR type to a TypeCode and go through the private Read
 * switch; GetContent unwraps each library result and turns a failure or null content into a
 * CommunicationException. Typed writes go through the private Write switch and then GetResult,
 * which reads the address back and rewrites on mismatch when IsReadAfterWrite is set. Connect must
 * run before any read or write, because it creates the plc client that the other members use.
 */
using HslCommunication.LogNet;
using HslCommunication.Profinet.Melsec;
using HslCommunication;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Reflection;
using System.Text;

namespace IxdeNex
{
    [Description("三菱EtherNet/IP(CIP)")]
    /// <summary>
    /// 三菱以太网通讯类
    /// </summary>
    public class MelsecEtherNetCommunicator : BaseCommunicator
    {
        /// <summary>
        /// The library client, replaced on every Connect and shared by reads, writes and the ping
        /// loop; a ping loop stops once this reference no longer matches the client it captured.
        /// </summary>
        private MelsecCipNet plc;
        private string _ipAddress;
        private int _port;
        /// <summary>
        /// Backs IsConnected. Connect sets it from the connection result, the ping loop then
        /// updates it every pass, and Disconnect clears it.
        /// </summary>
        private bool _connected;
        private string _name;

        private ILogNet _logNet;
        public override ILogNet LogNet { get => _logNet; }
        public override string Name => _name;
        public override bool IsConnected => _connected;
        /// <summary>
        /// When true, GetResult and WriteCustomer read each written address back and compare it
        /// with the written value before reporting success.
        /// </summary>
        public override bool IsReadAfterWrite { get; set; } = true;
        /// <summary>
        /// Keeps the ping loop running. Connect sets it before starting a loop, and Disconnect and
        /// Dispose clear it so the loop ends on its next pass.
        /// </summary>
        private bool _isPing = true;
        /// <summary>
        /// Only checks and stores the endpoint; nothing goes over the network until Connect. The
        /// address must parse as an IP literal, so a host name is logged and rejected with
        /// IpAddressError.
        /// </summary>
        public MelsecEtherNetCommunicator(string ipAddress, int port, string name)
        {
            // Each communicator logs into its own folder, named after name, below the application
            // base directory.
            string logPath = AppDomain.CurrentDomain.BaseDirectory + $"Log_PLCReadWrite\\{name}";
            // Log files roll over at 10 * 1024 * 1024 bytes (10 MB) each, and up to 100 files are
            // kept.
            _logNet = new LogNetFileSize(logPath, 10 * 1024 * 1024, 100);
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
        /// Unwraps a library read result into its boxed Content. A failed result and a successful
        /// one with null content both become ReadFailed. The catch logs that exception and wraps it
        /// once more, so callers get a CommunicationException whose inner exception holds the first
        /// one.
        /// </summary>
        private object GetContent<T>(OperateResult<T> operateResult, string address)
        {
            try
            {
                if (!operateResult.IsSuccess)
                {
                    throw new CommunicationException($"数据读取失败，数据类型：【{typeof(T).Name}】，地址：【{address}】，错误信息：【{operateResult.Message}】", CommunicationErrorType.ReadFailed);
                }
                if (operateResult.Content == null)
                {
                    throw new CommunicationException($"数据读取错误，未取到数据结果，地址：【{address}】", CommunicationErrorType.ReadFailed);
                }
                return operateResult.Content;
            }
            catch (Exception ex)
            {
                LogNet.WriteException(Name, ex.Message, ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.ReadFailed, null, ex);
            }
        }

        /// <summary>
        /// 获取结果
        /// </summary>
        /// <exception cref="CommunicationException"></exception>
        private bool GetResult<T>(OperateResult operateResult, string address, T value)
        {
            // Collects a trace of the write and of each read-back. The finally block logs it as
            // info whether GetResult returns or throws.
            StringBuilder sbResult = new StringBuilder();
            try
            {
                sbResult.AppendLine($"数据写入，地址：【{address}】，写入的数据：【{value}】");
                if (!operateResult.IsSuccess)
                {
                    throw new CommunicationException($"数据写入失败，数据类型：【{typeof(T).Name}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{operateResult.Message}】", CommunicationErrorType.WriteFailed);
                }
                // Read-back check: up to five reads, with a rewrite after each of the first four
                // mismatches, so the address is written at most five times counting the caller's
                // write.
                if (IsReadAfterWrite)
                {
                    object readData = null;
                    for (int i = 0; i < 5; i++)
                    {
                        // Arrays are read back by element type and length through the private
                        // Read, and scalars through Read<T>. For example, a written int[3] is read
                        // back as Read(address, TypeCode.Int32, 3), which returns an int[].
                        object result = value is Array array ? Read(address, Type.GetTypeCode(array.GetType().GetElementType()), (ushort)array.Length) : Read<T>(address);
                        sbResult.AppendLine($"数据写入后读取，地址：【{address}】，读取的数据：【{result}】");
                        readData = result;
                        // StructuralEqualityComparer compares arrays element by element, so an
                        // int[] read back equals the written int[] when the values match. A
                        // one-element array is compared by its single element, because Read with
                        // length 1 returns a scalar, not an array.
                        if (System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(result, value is Array { Length: 1 } one ? one.GetValue(0) : value))
                        {
                            sbResult.AppendLine($"数据写入后读取校验成功，地址：【{address}】，写入的数据：【{value}】，读取的数据：【{result}】");
                            return true;
                        }
                        else if (i < 4)
                        {
                            // The next pass of the loop reads the address back again to judge this
                            // rewrite.
                            Write(address, value);
                        }
                    }
                    sbResult.AppendLine($"数据写入后读取校验失败，地址：【{address}】，写入的数据：【{value}】，读取的数据：【{readData}】");
                    // The exception message is the whole trace so far. The catch below wraps it
                    // again.
                    throw new CommunicationException(sbResult.ToString(), CommunicationErrorType.WriteFailed);
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Read errors raised during the read-back check also end up here, so they reach
                // the caller as WriteFailed.
                LogNet.WriteException(Name, ex.Message, ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.WriteFailed, null, ex);
            }
            finally
            {
                LogNet.WriteInfo(Name, sbResult.ToString());
            }
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="value">写入值</param>
        /// <exception cref="CommunicationException"></exception>
        private OperateResult Write(string address, object value)
        {
            // Dispatches on the runtime type of value to the matching MelsecCipNet Write overload.
            // Scalars not listed, such as long or double, fall to the default branch and throw
            // TypeError. A TypeError thrown inside keeps its error type, while any other exception
            // becomes TypeError with the original as inner exception.
            try
            {
                // A null value throws here, and the general catch turns that into a TypeError.
                Type type = value.GetType();
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean:
                        return plc.Write(address, Convert.ToBoolean(value));
                    case TypeCode.Byte:
                        return plc.Write(address, Convert.ToByte(value));
                    case TypeCode.Char:
                        // A char is sent as its UInt16 code, so 'A' is written as 65.
                        return plc.Write(address, (ushort)Convert.ToChar(value));
                    case TypeCode.Int16:
                        return plc.Write(address, Convert.ToInt16(value));
                    case TypeCode.Int32:
                        return plc.Write(address, Convert.ToInt32(value));
                    case TypeCode.Single:
                        return plc.Write(address, Convert.ToSingle(value));
                    case TypeCode.String:
                        return plc.Write(address, Convert.ToString(value));
                    case TypeCode.UInt16:
                        return plc.Write(address, Convert.ToUInt16(value));
                    case TypeCode.UInt32:
                        return plc.Write(address, Convert.ToUInt32(value));
                    // Arrays have TypeCode.Object, so they land here and are matched by exact
                    // element type; an array of any other element type throws TypeError below.
                    default:
                        if (value is int[] v_int)
                        {
                            return plc.Write(address, v_int);
                        }
                        else if (value is uint[] v_uint)
                        {
                            return plc.Write(address, v_uint);
                        }
                        else if (value is short[] v_short)
                        {
                            return plc.Write(address, v_short);
                        }
                        else if (value is ushort[] v_ushort)
                        {
                            return plc.Write(address, v_ushort);
                        }
                        else if (value is bool[] v_bool)
                        {
                            return plc.Write(address, v_bool);
                        }
                        else if (value is float[] v_float)
                        {
                            return plc.Write(address, v_float);
                        }
                        else if (value is double[] v_double)
                        {
                            return plc.Write(address, v_double);
                        }
                        else if (value is byte[] v_byte)
                        {
                            return plc.Write(address, v_byte);
                        }

                        throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{type.Name}】，地址：【{address}】", CommunicationErrorType.TypeError);
                }
            }
            catch (CommunicationException ex)
            {
                // Rethrown with the same message and error type but without the first exception as
                // inner exception.
                throw new CommunicationException(ex.Message, ex.ErrorType);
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
        /// <param name="length">长度，字符串类型参数：表示字符串长度</param>
        /// <exception cref="CommunicationException"></exception>
        private object Read(string address, TypeCode typeCode, ushort length = 1)
        {
            // Maps a TypeCode and length to one MelsecCipNet read. A length above 1 uses the array
            // overload and returns an array; a length of 0 or 1 uses the single-value overload and
            // returns a scalar, which is why Read<T>(address, length) wraps a non-array result.
            // For String, length is passed to ReadString as its length argument.
            try
            {
                switch (typeCode)
                {
                    case TypeCode.Boolean:
                        if (length > 1)
                        {
                            return GetContent(plc.ReadBool(address, length), address);
                        }
                        else
                        {
                            return GetContent(plc.ReadBool(address), address);
                        }
                    case TypeCode.Byte:
                        if (length > 1)
                        {
                            return GetContent(plc.Read(address, length), address);
                        }
                        else
                        {
                            return GetContent(plc.ReadByte(address), address);
                        }
                    case TypeCode.Char:
                        if (length > 1)
                        {
                            // Each byte becomes one char, so a read of length 3 that returns bytes
                            // 0x41, 0x42, 0x43 yields 'A', 'B', 'C'.
                            return Array.ConvertAll((byte[])GetContent(plc.Read(address, length), address), b => (char)b);
                        }
                        else
                        {
                            // GetContent returns a boxed byte, which must be unboxed as byte
                            // before it is widened to char; casting the box straight to char would
                            // throw InvalidCastException.
                            return (char)(byte)GetContent(plc.ReadByte(address), address);
                        }
                    case TypeCode.Int16:
                        if (length > 1)
                        {
                            return GetContent(plc.ReadInt16(address, length), address);
                        }
                        else
                        {
                            return GetContent(plc.ReadInt16(address), address);
                        }

                    case TypeCode.Int32:
                        if (length > 1)
                        {
                            return GetContent(plc.ReadInt32(address, length), address);
                        }
                        else
                        {
                            return GetContent(plc.ReadInt32(address), address);
                        }
                    case TypeCode.UInt16:
                        if (length > 1)
                        {
                            return GetContent(plc.ReadUInt16(address, length), address);
                        }
                        else
                        {
                            return GetContent(plc.ReadUInt16(address), address);
                        }
                    case TypeCode.UInt32:
                        if (length > 1)
                        {
                            return GetContent(plc.ReadUInt32(address, length), address);
                        }
                        else
                        {
                            return GetContent(plc.ReadUInt32(address), address);
                        }
                    case TypeCode.Single:
                        if (length > 1)
                        {
                            return GetContent(plc.ReadFloat(address, length), address);
                        }
                        else
                        {
                            return GetContent(plc.ReadFloat(address), address);
                        }
                    case TypeCode.Double:
                        if (length > 1)
                        {
                            return GetContent(plc.ReadDouble(address, length), address);
                        }
                        else
                        {
                            return GetContent(plc.ReadDouble(address), address);
                        }
                    case TypeCode.String:
                        if (length > 1)
                        {
                            return GetContent(plc.ReadString(address, length), address);
                        }
                        else
                        {
                            return GetContent(plc.ReadString(address), address);
                        }
                    default:
                        // Type codes without a case here, such as Int64 or Decimal, are rejected
                        // as TypeError.
                        throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{typeCode.ToString()}】，地址：【{address}】", CommunicationErrorType.TypeError);
                }
            }
            catch (CommunicationException ex)
            {
                // Keeps the error type, so a ReadFailed from GetContent reaches the caller as
                // ReadFailed.
                throw new CommunicationException(ex.Message, ex.ErrorType);
            }
            catch (Exception ex)
            {
                // Exceptions from the library become ReadException and keep the original as inner
                // exception.
                throw new CommunicationException("读取数据异常,错误信息:" + ex.Message, CommunicationErrorType.ReadException, null, ex);
            }
        }

        /// <summary>
        /// Ping连接
        /// </summary>
        private void Ping()
        {
            // Captures the client of this connection, so the loop ends when a later Connect
            // replaces plc as well as when _isPing is cleared.
            var client = plc;
            Task.Run(() =>
            {
                while (_isPing && client == plc)
                {
                    try
                    {
                        // Each pass pings the PLC's IP address. Success marks the communicator
                        // connected, and any other status or an exception marks it disconnected.
                        var result = plc.IpAddressPing();
                        if (result == System.Net.NetworkInformation.IPStatus.Success)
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
                        // Paces the loop at about ten passes per second. The finally makes the
                        // sleep run even when the ping throws.
                        Thread.Sleep(100);
                    }
                }
            });
        }

        /// <summary>
        /// Disposes any earlier client, builds a new one from the stored IP and port, and opens the
        /// connection. The ping loop starts whether or not the connection succeeded, so later ping
        /// results can change IsConnected after a failed connect. Returns the library's success
        /// flag; only an exception becomes ConnectFailed, after it is logged.
        /// </summary>
        public override bool Connect()
        {
            try
            {
                plc?.Dispose();
                // Assigning the new client also ends the previous ping loop, because its captured
                // client no longer equals plc.
                plc = new MelsecCipNet() { IpAddress = _ipAddress, Port = _port };
                var result = plc.ConnectServer();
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
                Ping();
                return result.IsSuccess;
            }
            catch (Exception ex)
            {
                LogNet.WriteException(Name, $"PLC连接失败，IP：【{_ipAddress}】，Port：【{_port}】，错误信息：【{ex.Message}】", ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.ConnectFailed, null, ex);
            }
        }

        /// <summary>
        /// Returns false when there is no client, or when closing fails or throws. In every case
        /// the finally clears the connected flag and stops the ping loop.
        /// </summary>
        public override bool Disconnect()
        {
            try
            {
                return plc != null && plc.ConnectClose().IsSuccess;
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

        /// <summary>
        /// Stops pinging, closes the connection and disposes the client. It also works before
        /// Connect, since both Disconnect and the null-conditional Dispose handle a null plc.
        /// </summary>
        public override void Dispose()
        {
            _isPing = false;
            Disconnect();
            plc?.Dispose();
            GC.SuppressFinalize(this);
        }

        ~MelsecEtherNetCommunicator()
        {
            Dispose();
        }

        /// <summary>
        /// Reads length raw bytes. length is cast to ushort, so 65536 becomes 0.
        /// </summary>
        public override byte[] Read(string address, int length)
        {
            return (byte[])GetContent(plc.Read(address, (ushort)length), address);
        }

        /// <summary>
        /// Reads one value of T. T must have a case in the private Read, and the boxed result must
        /// be exactly T for the cast to succeed.
        /// </summary>
        public override T Read<T>(string address)
        {
            return (T)Read(address, Type.GetTypeCode(typeof(T)), 1);
        }

        public override T[] Read<T>(string address, ushort length)
        {
            object data = Read(address, Type.GetTypeCode(typeof(T)), length);
            // With length above 1 the result is already a T[]; with 1 or 0 the private Read
            // returns a scalar, which is wrapped here, so Read<short>(address, 1) returns a
            // one-element short[].
            return data as T[] ?? new[] { (T)data };
        }

        public override object ReadAsObj(string address, string dataType)
        {
            // Looks up the TypeCode through SiemensDBDataType.GetTypeCode for the dataType string
            // and reads one value of that type.
            return Read(address, SiemensDBDataType.GetTypeCode(dataType), 1);
        }

        /// <summary>
        /// Fills a user-defined type through the library's ReadCustomer. A failure is logged by
        /// GetContent and again here, then rethrown as ReadException.
        /// </summary>
        public override T ReadCustomer<T>(string address)
        {
            try
            {
                return (T)GetContent(plc.ReadCustomer<T>(address), address);
            }
            catch (Exception ex)
            {
                LogNet.WriteException(Name, $"【{Name}】PLC读取异常，地址：【{address}】，错误信息：【{ex.Message}】", ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.ReadException, null, ex);
            }
        }

        /// <summary>
        /// Polls address until it holds value and returns the elapsed time. Byte is polled by hand
        /// below; Int16, Int32, UInt16 and UInt32 use the library's Wait; any other type throws
        /// NotSupportedException.
        /// </summary>
        public override OperateResult<TimeSpan> Wait<T>(string address, int readInterval, int waitTimeout, T value)
        {
            var typeCode = Type.GetTypeCode(typeof(T));
            switch (typeCode)
            {
                case TypeCode.Byte:
                    // In the Byte loop, a read failure is returned at once and a match returns the
                    // time since the start. Otherwise the loop sleeps readInterval ms and tries
                    // again. A waitTimeout of 0 or less waits with no limit, and readInterval 50
                    // with waitTimeout 1000 gives about twenty reads before the timeout result.
                    var dt = DateTime.Now;
                    while (true)
                    {
                        var readResult = plc.ReadByte(address);
                        if (!readResult.IsSuccess) return OperateResult.CreateFailedResult<TimeSpan>(readResult);
                        if (readResult.Content == Convert.ToByte(value))
                        {
                            return OperateResult.CreateSuccessResult<TimeSpan>(DateTime.Now - dt);
                        }
                        else
                        {
                            if (waitTimeout > 0)
                            {
                                if ((DateTime.Now - dt).TotalMilliseconds > waitTimeout)
                                {
                                    return new OperateResult<TimeSpan>(StringResources.Language.CheckDataTimeout + waitTimeout);
                                }
                            }
                            HslCommunication.Core.HslHelper.ThreadSleep(readInterval);
                        }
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
        /// Writes raw bytes with no read-back check and no logging. A failed result returns false,
        /// and only a library exception becomes WriteFailed.
        /// </summary>
        public override bool Write(string address, byte[] data)
        {
            try
            {
                var result = plc.Write(address, data);
                return result.IsSuccess ? result.IsSuccess : false;
            }
            catch (Exception ex)
            {
                throw new CommunicationException($"写入数据异常,地址:【{address}】,错误信息: " + ex.Message, CommunicationErrorType.WriteFailed, null, ex);
            }
        }

        /// <summary>
        /// The private Write runs first, as an argument, and GetResult then checks its result and
        /// does the optional read-back.
        /// </summary>
        public override bool Write<T>(string address, T value)
        {
            return GetResult(Write(address, value), address, value);
        }

        public override bool Write<T>(string address, T[] values)
        {
            // values is passed on as an array, so GetResult reads it back by element type and
            // length.
            return GetResult(Write(address, values), address, values);
        }

        /// <summary>
        /// Writes a user-defined type through the library's WriteCustomer. When IsReadAfterWrite is
        /// set, it reads the value back up to five times and compares the public properties one by
        /// one; it rewrites after each pass with a mismatch, the fifth included. Success needs
        /// every property to match in one pass, so a type with no public properties ends in failure
        /// after five passes.
        /// </summary>
        public override bool WriteCustomer<T>(string address, [System.Diagnostics.CodeAnalysis.NotNull] T value)
        {
            StringBuilder sbResult = new StringBuilder();
            try
            {
                var result = plc.WriteCustomer(address, value);
                sbResult.AppendLine($"数据写入，地址：【{address}】，写入的数据：【{JsonConvert.SerializeObject(value)}】");
                if (result.IsSuccess)
                {
                    if (IsReadAfterWrite)
                    {
                        object readData = null;
                        for (int i = 0; i < 5; i++)
                        {
                            var content = ReadCustomer<T>(address);
                            sbResult.AppendLine($"数据写入后读取，地址：【{address}】，读取的数据：【{JsonConvert.SerializeObject(content)}】");
                            readData = content;
                            var propertyInfos = typeof(T).GetProperties();
                            for (int j = 0; j < propertyInfos.Length; j++)
                            {
                                // Property values are compared structurally, so array-typed
                                // properties match element by element.
                                var value1 = propertyInfos[j].GetValue(value);
                                var value2 = propertyInfos[j].GetValue(content);
                                if (!System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(value1, value2))
                                {
                                    break;
                                }
                                else
                                {
                                    // This success line is added once for each matching property,
                                    // not once per pass.
                                    sbResult.AppendLine($"数据写入后读取校验成功，地址：【{address}】，写入的数据：【{JsonConvert.SerializeObject(value)}】，读取的数据：【{JsonConvert.SerializeObject(content)}】");
                                    if (j == propertyInfos.Length - 1)
                                    {
                                        return true;
                                    }
                                }
                            }
                            plc.WriteCustomer(address, value);
                        }
                        sbResult.AppendLine($"数据写入后读取校验失败，地址：【{address}】，写入的数据：【{JsonConvert.SerializeObject(value)}】，读取的数据：【{JsonConvert.SerializeObject(readData)}】");
                        throw new CommunicationException($"数据写入后读取校验失败，地址：【{address}】，写入的数据：【{JsonConvert.SerializeObject(value)}】，读取的数据：【{JsonConvert.SerializeObject(readData)}】", CommunicationErrorType.WriteFailed);
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    throw new CommunicationException($"数据写入失败，数据类型：【{typeof(T).Name}】，地址：【{address}】，写入的数据：【{JsonConvert.SerializeObject(value)}】，错误信息：【{result.Message}】", CommunicationErrorType.WriteFailed);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a read error during the check, is logged and rethrown as
                // WriteFailed; the finally still logs the trace.
                LogNet.WriteException(Name, ex.Message, ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.WriteFailed, null, ex);
            }
            finally
            {
                LogNet.WriteInfo(Name, sbResult.ToString());
            }
        }

        /// <summary>
        /// Converts value to the CLR type named by dataType, ignoring case, and writes it through
        /// the private Write and GetResult: dint to int, dw to uint, int to short, w to ushort, and
        /// float, bool, byte and string to their own types. A failed conversion throws TypeError
        /// before anything is written, so WriteObj(address, "INT", 40000) fails because 40000
        /// exceeds the short range. An unknown name also throws TypeError.
        /// </summary>
        public override bool WriteObj(string address, string dataType, object value)
        {
            bool result = false;
            switch (dataType.ToLower())
            {
                case "dint":
                    int tempInt;
                    try
                    {
                        tempInt = Convert.ToInt32(value);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】", CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult(Write(address, tempInt), address, tempInt);
                    break;
                case "dw":
                    uint tempUInt;
                    try
                    {
                        tempUInt = Convert.ToUInt32(value);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】", CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult(Write(address, tempUInt), address, tempUInt);
                    break;
                case "int":
                    short tempShort;
                    try
                    {
                        tempShort = Convert.ToInt16(value);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】", CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult(Write(address, tempShort), address, tempShort);
                    break;
                case "w":
                    ushort tempUShort;
                    try
                    {
                        tempUShort = Convert.ToUInt16(value);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】", CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult(Write(address, tempUShort), address, tempUShort);
                    break;
                case "float":
                    float tempFloat;
                    try
                    {
                        tempFloat = Convert.ToSingle(value);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】", CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult(Write(address, tempFloat), address, tempFloat);
                    break;
                case "bool":
                    bool tempBool;
                    try
                    {
                        tempBool = Convert.ToBoolean(value);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】", CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult(Write(address, tempBool), address, tempBool);
                    break;
                case "byte":
                    byte tempByte;
                    try
                    {
                        tempByte = Convert.ToByte(value);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】", CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult(Write(address, tempByte), address, tempByte);
                    break;
                case "string":
                    string tempStr;
                    try
                    {
                        // A null value makes ToString throw here, which becomes a TypeError.
                        tempStr = value.ToString();
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】", CommunicationErrorType.TypeError, null, ex);
                    }
                    result = GetResult(Write(address, tempStr), address, tempStr);
                    break;
                case "char":
                    break;
                default:
                    throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{dataType}】，地址：【{address}】", CommunicationErrorType.TypeError);
            }
            return result;
        }

    }
}
