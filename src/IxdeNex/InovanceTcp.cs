/*
 * Wraps an HslCommunication InovanceTcpNet client behind the BaseCommunicator contract and adds
 * typed reads, verified writes and a background reachability check. Connect creates a fresh client
 * and starts a loop that pings the PLC's IP every 100 ms to keep the connected flag current. Reads
 * choose a typed client call from a TypeCode and pass the result through GetContent, which turns a
 * failed or empty result into a CommunicationException. Writes choose a client overload from the
 * value's runtime type, then GetResult checks the outcome and can read the value back and rewrite
 * it until it matches. Each instance logs to its own size-limited file set.
 */
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Net;
using HslCommunication.LogNet;
using HslCommunication.Profinet.Inovance;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Text;

namespace IxdeNex
{

    /// <summary>
    /// The Description attribute gives this communicator type a display label.
    /// </summary>
    [Description("汇川Tcp")]
    public class InovanceTcp : BaseCommunicator
    {

        /// <summary>
        /// Null until Connect runs. Each Connect disposes the previous instance and assigns a new
        /// one, and the ping loop compares against this field to notice that it has been replaced.
        /// </summary>
        private InovanceTcpNet plc;

        private string _ipAddress;

        private int _port;

        /// <summary>
        /// Written by Connect, by Disconnect and by the ping task. After connecting, IsConnected
        /// therefore reflects the latest ping result rather than the outcome of the TCP connect.
        /// </summary>
        private bool _connected;

        private string _name;

        private ILogNet _logNet;

        public override ILogNet LogNet => _logNet;

        public override string Name => _name;

        public override bool IsConnected => _connected;

        /// <summary>
        /// Keeps the ping loop running. Connect sets it to true; Disconnect and Dispose set it to
        /// false.
        /// </summary>
        private bool _isPing = true;

        /// <summary>
        /// When true, every write that goes through GetResult is checked by reading the address
        /// back.
        /// </summary>
        public override bool IsReadAfterWrite { get; set; }= true;
        public InovanceTcp(string ipAddress, int port, string name)
        {
            // Each communicator name gets its own folder under the application's base directory,
            // so two instances that share a name also share log files.
            var logPath = AppDomain.CurrentDomain.BaseDirectory + @"Log_PLCReadWrite\" + name;

            // Files roll over at 10 * 1024 * 1024 = 10,485,760 bytes, and 100 is passed as the
            // library's limit on the number of files kept.
            _logNet = new LogNetFileSize(logPath, 10 * 1024 * 1024, 100);

            // Only an IP literal passes this check, so a host name is rejected. The port is not
            // checked. The error is logged before the throw so the rejected address is recorded.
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
        /// Returns the content boxed as object. Any exception in the try block, including its own
        /// ReadFailed, is logged and rethrown as DataError with the original as its inner
        /// exception. For example, a failed ReadInt32 at an address reaches the caller as a
        /// DataError whose inner exception is a ReadFailed carrying the library's message.
        /// </summary>
        private object GetContent<T>(OperateResult<T> operateResult, string address)
        {
            #region 数据转换

            try
            {
                if (!operateResult.IsSuccess)
                {
                    throw new CommunicationException($"数据读取失败，数据类型：【{typeof(T).Name}】，地址：【{address}】，错误信息：【{operateResult.Message}】", CommunicationErrorType.ReadFailed);
                }
                var value = operateResult.Content;
                // This check matters for strings and arrays. A value-type T is boxed when
                // returned, so it is never null here.
                if (value == null)
                {
                    throw new CommunicationException($"数据读取错误，未取到数据结果，地址：【{address}】", CommunicationErrorType.ReadFailed);
                }
                return value;
            }
            catch (Exception ex)
            {
                LogNet.WriteException(Name, ex.Message, ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.DataError, null, ex);
            }
            #endregion
        }

        
        /// <summary>
        /// Always returns true or throws. Any failure, including a failed first write, ends as a
        /// WriteException wrapping the specific error.
        /// </summary>
        private bool GetResult<T>(OperateResult operateResult, string address, T value)
        {
            // Collects a trace of the write and of every read-back. The finally block logs it
            // whether verification succeeds or fails.
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.AppendLine($"数据写入，地址：【{address}】，写入的数据：【{value}】");
                if (!operateResult.IsSuccess)
                {
                    throw new CommunicationException($"数据写入失败，数据类型：【{typeof(T).Name}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{operateResult.Message}】", CommunicationErrorType.WriteFailed);
                }

                //写入报错判断
                if (this.IsReadAfterWrite)
                {
                    object result = null;
                    // Performs at most five read-backs and at most four rewrites, because i < 4
                    // skips the rewrite after the last read. For example, if the third read
                    // matches, two extra writes were sent before success.
                    for (int i = 0; i < 5; i++)
                    {
                        // An array is read back using its element type and its length; a scalar is
                        // read through Read<T>. A one-element array gives length 1, which makes
                        // Read return a scalar rather than an array.
                        object readResult = value is Array array ? Read(address, Type.GetTypeCode(array.GetType().GetElementType()), (ushort)array.Length) : Read<T>(address);
                        sb.AppendLine($"数据写入后读取，地址：【{address}】，读取的数据：【{readResult}】");
                        result = readResult;
                        // StructuralEqualityComparer compares arrays element by element. A
                        // one-element array is compared with its only element because its
                        // read-back is a scalar. For example, writing new int[] { 7 } reads back a
                        // boxed 7, which equals GetValue(0).
                        if (System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(readResult, value is Array { Length: 1 } one ? one.GetValue(0) : value))
                        {
                            sb.AppendLine($"数据写入后读取校验成功，地址：【{address}】，写入的数据：【{value}】，读取的数据：【{readResult}】");
                            return true;
                        }
                        else
                        {
                            if (i < 4)
                            {
                                // The rewrite's result is ignored; the next iteration's read-back
                                // decides whether the value took.
                                Write(address, (object)value);
                            }
                        }
                    }
                    sb.AppendLine($"数据写入后读取校验失败，地址：【{address}】，写入的数据：【{value}】，读取的数据：【{result}】");
                    // The message carries the whole trace. The catch below rewraps it as
                    // WriteException, with this WriteFailed exception as the inner one.
                    throw new CommunicationException(sb.ToString(), CommunicationErrorType.WriteFailed);

                }
                return true;
            }
            catch (Exception ex)
            {
                LogNet.WriteException(Name, ex.Message, ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.WriteException, null, ex);
            }
            finally
            {
                LogNet.WriteInfo(Name,sb.ToString());
            }
        }

        
        /// <summary>
        /// Scalars are dispatched by TypeCode. Arrays report TypeCode.Object, so they land in
        /// default and are matched by the is-checks. Any other type ends in the TypeError throw.
        /// </summary>
        private OperateResult Write(string address, object value)
        {
            try
            {
                var type = value.GetType();
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Int32: return plc.Write(address, Convert.ToInt32(value));
                    case TypeCode.UInt32: return plc.Write(address, Convert.ToUInt32(value));
                    case TypeCode.Int16: return plc.Write(address, Convert.ToInt16(value));
                    case TypeCode.UInt16: return plc.Write(address, Convert.ToUInt16(value));
                    case TypeCode.Single: return plc.Write(address, Convert.ToSingle(value));
                    case TypeCode.Boolean: return plc.Write(address, Convert.ToBoolean(value));
                    case TypeCode.Byte: return plc.Write(address, Convert.ToByte(value));
                    case TypeCode.String: return plc.Write(address, Convert.ToString(value));
                    case TypeCode.Char: return plc.Write(address, Convert.ToChar(value));
                    default:
                        if (value is int[])
                            return plc.Write(address, value as int[]);
                        if (value is uint[])
                            return plc.Write(address, value as uint[]);
                        if (value is Int16[])
                            return plc.Write(address, value as Int16[]);
                        if (value is UInt16[])
                            return plc.Write(address, value as UInt16[]);
                        if (value is bool[])
                            return plc.Write(address, value as bool[]);
                        if (value is float[])
                            return plc.Write(address, value as float[]);
                        if (value is double[])
                            return plc.Write(address, value as double[]);
                        if (value is byte[])
                            return plc.Write(address, value as byte[]);
                        throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{type.Name}】，地址：【{address}】", CommunicationErrorType.TypeError);
                }

            }
            catch (CommunicationException cex)
            {
                // Rethrows with the same message and error type, so a TypeError raised in default
                // reaches the caller as TypeError rather than through the generic wrap below.
                throw new CommunicationException(cex.Message, cex.ErrorType);
            }
            catch (Exception ex)
            {
                throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{address}】，地址：【{value}】", CommunicationErrorType.TypeError, null, ex);
            }
        }

        
        /// <summary>
        /// A length above 1 selects the client's array overloads. A length of 1 or 0 selects the
        /// single-value calls, and the result is returned boxed.
        /// </summary>
        private object Read(string address, TypeCode typeCode, ushort length = 1)
        {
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
                            // Byte arrays come from the client's raw Read, which already returns
                            // byte[].
                            return GetContent<byte[]>(plc.Read(address, length), address);
                        }
                        else
                        {
                            return GetContent<byte>(plc.ReadByte(address), address);
                        }

                    case TypeCode.String:
                        // A requested length of 1 or 0 is sent to ReadString as 0; any larger
                        // length is passed through unchanged.
                        return GetContent<string>(plc.ReadString(address, length > 1 ? length : (ushort)0), address);

                    case TypeCode.Char:
                        if (length > 1)
                        {
                            // Raw bytes are read and each byte is widened to a char, so only code
                            // values 0–255 can come back. For example, the byte 65 becomes 'A'.
                            return Array.ConvertAll((byte[])GetContent<byte[]>(plc.Read(address, length), address), b => (char)b);
                        }
                        else
                        {
                            return (char)(byte)GetContent<byte>(plc.ReadByte(address), address);
                        }
                    default:
                        throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{typeCode.ToString()}】，地址：【{address}】", CommunicationErrorType.TypeError);
                }
            }
            catch (CommunicationException e)
            {
                // Keeps the original error type, such as ReadFailed or TypeError, instead of
                // folding it into ReadException.
                throw new CommunicationException(e.Message, e.ErrorType);
            }
            catch (Exception e)
            {
                throw new CommunicationException("读取数据异常,错误信息:" + e.Message, CommunicationErrorType.ReadException, null, e);
            }
        }

        
        /// <summary>
        /// Captures the current client, and the loop ends once _isPing is false or Connect has
        /// assigned a new client. Each pass pings the IP address and sets the connected flag from
        /// the status; an exception counts as disconnected. The loop runs on a thread-pool task and
        /// blocks that thread while it sleeps.
        /// </summary>
        void Ping()
        {
            var client = plc;
            Task.Run(() =>
            {
                while (_isPing && client == plc)
                {
                    try
                    {
                        var result = plc.IpAddressPing();
                        if (result == IPStatus.Success)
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
                        // The sleep is in finally, so a ping that throws still waits 100 ms before
                        // the next attempt instead of spinning.
                        System.Threading.Thread.Sleep(100);
                    }
                }
            });
        }

        #region 接口重写

        /// <summary>
        /// 连接
        /// </summary>
        public override bool Connect()
        {
            try
            {
                // Disposing the previous client first and then replacing it makes any earlier ping
                // loop exit, because its captured client no longer equals plc.
                plc?.Dispose();
                plc = new InovanceTcpNet(_ipAddress, _port,1);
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
                // Pinging starts even when ConnectServer failed, so IsConnected can later turn
                // true if the IP answers pings while the TCP session is down.
                _isPing = true;
                Ping();
                return result.IsSuccess;

            }
            catch (Exception e)
            {
                // The exception is logged with the endpoint and then rethrown as ConnectFailed.
                LogNet.WriteException(Name, $"PLC连接失败，IP：【{_ipAddress}】，Port：【{_port}】，错误信息：【{e.Message}】", e);
                throw new CommunicationException(e.Message, CommunicationErrorType.ConnectFailed, null, e);
            }
        }



        /// <summary>
        /// 断开
        /// </summary>
        /// <returns></returns>
        public override bool Disconnect()
        {
            try
            {
                // Returns false if Connect was never called.
                if (plc != null)
                {
                    var result = plc.ConnectClose();
                    // If ConnectClose throws, this line is skipped and the catch returns false,
                    // leaving the ping loop running.
                    _isPing = false;
                    return result.IsSuccess;
                }
                return false;

            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Runs on every path, but a still-running ping loop can set the flag back to true
                // on its next pass.
                _connected = false;
            }
        }

        /// <summary>
        /// Stops the ping loop first, then closes and disposes the client. The finalizer also runs
        /// this.
        /// </summary>
        public override void Dispose()
        {
            _isPing = false;
            this.Disconnect();
            this.plc?.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The length is cast to ushort, so values above 65535 wrap; for example, 65536 becomes 0.
        /// </summary>
        public override byte[] Read(string address, int length)
        {
            return (byte[])GetContent<byte[]>(plc.Read(address, (ushort)length), address);
        }

        /// <summary>
        /// The TypeCode of T picks the read, and the cast unboxes it, so T must be one of the types
        /// handled in Read. For example, Read&lt;long&gt; maps to TypeCode.Int64, which has no
        /// case, and ends in a TypeError.
        /// </summary>
        public override T Read<T>(string address)
        {
            return (T)this.Read(address, Type.GetTypeCode(typeof(T)), 1);

        }

        /// <summary>
        /// With a length of 1 or 0, Read returns a scalar, so the as-cast yields null and the value
        /// is wrapped in a one-element array. A string T is also wrapped this way, because
        /// ReadString returns a single string.
        /// </summary>
        public override T[] Read<T>(string address, ushort length)
        {
            object data = this.Read(address, Type.GetTypeCode(typeof(T)), length);
            return data as T[] ?? new[] { (T)data };
        }

        /// <summary>
        /// The type name is resolved through SiemensDBDataType.GetTypeCode, and a single value is
        /// read.
        /// </summary>
        public override object ReadAsObj(string address, string dataType)
        {
            return this.Read(address, SiemensDBDataType.GetTypeCode(dataType));
        }

        public override T ReadCustomer<T>(string address)
        {
            throw new Exception("该方法暂不可用");
        }

        /// <summary>
        /// 等待某个结果返回，在PLC进行校验的时候，教程常用，
        /// 如果手动实现等待校验的话，会频繁操作通讯，可以采用PLC来完成过程
        /// </summary>
        /// <param name="address">进行校验检查的地址</param>
        /// <param name="readInterval">连续读取的间隔时间</param>
        /// <param name="waitTimeout">等待动作完成的超时时间时间，如果为0，则无限等待</param>
        /// <param name="value">想要检查的实际结果值</param>
        /// <returns>返回最终的动作执行结果</returns>
        public override OperateResult<TimeSpan> Wait<T>(string address, int readInterval, int waitTimeout, T value)
        {
            // Byte uses a hand-written polling loop. The four integer types call the client's own
            // Wait, and every other type throws NotSupportedException.
            TypeCode typeCode = Type.GetTypeCode(typeof(T));

            switch (typeCode)
            {
                case TypeCode.Byte: 
                    DateTime start = DateTime.Now;
                    while (true)
                    {
                        var valueRead = this.plc.ReadByte(address);
                        // A failed read ends the wait at once with the failure result instead of
                        // retrying.
                        if (!valueRead.IsSuccess)
                            return OperateResult.CreateFailedResult<TimeSpan>(valueRead);
                        if (valueRead.Content == Convert.ToByte(value)) return OperateResult.CreateSuccessResult(DateTime.Now - start);

                        // The timeout is checked only after each read and comparison. A value that
                        // appears just as the limit passes is still accepted, and a timeout of 0
                        // or less polls forever.
                        if(waitTimeout > 0)
                        {
                            if ((DateTime.Now - start).TotalMilliseconds > waitTimeout) 
                                return new OperateResult<System.TimeSpan>(StringResources.Language.CheckDataTimeout + waitTimeout.ToString());
                        }
                        HslHelper.ThreadSleep(readInterval);
                    }
                case TypeCode.Int16: return plc.Wait(address, Convert.ToInt16(value), readInterval, waitTimeout);
                case TypeCode.Int32: return plc.Wait(address, Convert.ToInt32(value), readInterval, waitTimeout);
                case TypeCode.UInt16: return plc.Wait(address, Convert.ToUInt16(value), readInterval, waitTimeout);
                case TypeCode.UInt32: return plc.Wait(address, Convert.ToUInt32(value), readInterval, waitTimeout);
                default: throw new NotSupportedException();
            }
        }

        #endregion



        /// <summary>
        /// Returns false on a failed result without throwing or logging. This overload bypasses
        /// GetResult, so there is no read-back check. Exceptions become DataError.
        /// </summary>
        public override bool Write(string address, byte[] data)
        {
            try
            {
                var result = plc.Write(address, data);
                if (result.IsSuccess)
                {

                    return result.IsSuccess;
                }
                return false;

            }
            catch (Exception e)
            {
                throw new CommunicationException("写入数据异常,地址:【" + address + "】,错误信息: " + e.Message, CommunicationErrorType.DataError, null, e);
            }

        }

        /// <summary>
        /// The private Write runs before GetResult, so the value is already sent when verification
        /// starts. A TypeError thrown by Write skips GetResult's logging.
        /// </summary>
        public override bool Write<T>(string address, T value)
        {
            return GetResult(Write(address, (object)value), address, value);
        }

        /// <summary>
        /// The array is passed as the value, so GetResult sees an Array and reads back using its
        /// element type and length.
        /// </summary>
        public override bool Write<T>(string address, T[] values)
        {
            return GetResult(Write(address, (object)values), address, values);
        }

        public override bool WriteCustomer<T>(string address, [NotNull] T value)
        {
            throw new Exception("该方法暂不可用");
        }

        /// <summary>
        /// Type names are matched in lower case: dint→Int32, dw→UInt32, int→Int16, w→UInt16, plus
        /// float, bool, byte and string. Every case either returns GetResult's true or throws, so
        /// this method returns true or throws.
        /// </summary>
        public override bool WriteObj(string address, string dataType, object value)
        {
            var result = false;
            switch (dataType.ToLower())
            {
                case "dint":
                    {
                        int v;
                        try
                        {
                            // Conversion happens before anything is sent, so a bad value never
                            // reaches the PLC. For example, WriteObj(address, "INT", 40000)
                            // overflows Convert.ToInt16 and throws TypeError. A null value
                            // converts to 0 or false for the numeric and bool cases.
                            v = Convert.ToInt32(value);
                        }
                        catch (Exception e)
                        {
                            throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{e.Message}】", CommunicationErrorType.TypeError, null, e);
                        }
                        result = GetResult(Write(address, (object)v), address, v);
                        break;
                    };
                case "dw":
                    {
                        uint v;
                        try
                        {
                            v = Convert.ToUInt32(value);
                        }
                        catch (Exception e)
                        {
                            throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{e.Message}】", CommunicationErrorType.TypeError, null, e);
                        }
                        result = GetResult(Write(address, (object)v), address, v);
                        break;
                    };
                case "int":
                    {
                        Int16 v;
                        try
                        {
                            v = Convert.ToInt16(value);
                        }
                        catch (Exception e)
                        {
                            throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{e.Message}】", CommunicationErrorType.TypeError, null, e);
                        }
                        result = GetResult(Write(address, (object)v), address, v);
                        break;
                    };
                case "w":
                    {
                        UInt16 v;
                        try
                        {
                            v = Convert.ToUInt16(value);
                        }
                        catch (Exception e)
                        {
                            throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{e.Message}】", CommunicationErrorType.TypeError, null, e);
                        }
                        result = GetResult(Write(address, (object)v), address, v);
                        break;
                    };
                case "float":
                    {
                        float v;
                        try
                        {
                            v = Convert.ToSingle(value);
                        }
                        catch (Exception e)
                        {
                            throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{e.Message}】", CommunicationErrorType.TypeError, null, e);
                        }
                        result = GetResult(Write(address, (object)v), address, v);
                        break;
                    };
                case "bool":
                    {
                        Boolean v;
                        try
                        {
                            v = Convert.ToBoolean(value);
                        }
                        catch (Exception e)
                        {
                            throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{e.Message}】", CommunicationErrorType.TypeError, null, e);
                        }
                        result = GetResult(Write(address, (object)v), address, v);
                        break;
                    };
                case "byte":
                    {
                        byte v;
                        try
                        {
                            v = Convert.ToByte(value);
                        }
                        catch (Exception e)
                        {
                            throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{e.Message}】", CommunicationErrorType.TypeError, null, e);
                        }
                        result = GetResult(Write(address, (object)v), address, v);
                        break;
                    };
                case "string":
                    {
                        string v;
                        try
                        {
                            // A null value makes ToString throw, which is reported as a TypeError.
                            v = value.ToString();
                        }
                        catch (Exception e)
                        {
                            throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{e.Message}】", CommunicationErrorType.TypeError, null, e);
                        }
                        result = GetResult(Write(address, (object)v), address, v);
                        break;
                    };
                default:
                    // An unrecognised type name throws TypeError before any write is attempted.
                    throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{dataType}】，地址：【{address}】", CommunicationErrorType.TypeError);
            }
            return result;


        }

        /// <summary>
        /// Runs Dispose on the finalizer thread, which closes the connection and stops the ping
        /// loop if the object was not disposed explicitly.
        /// </summary>
        ~InovanceTcp()
        {
            Dispose();
        }
    }
}
