/*
 * Wraps an HslCommunication MelsecA1ENet client behind the BaseCommunicator contract. The
 * constructor checks the IP text and opens a size-rotating file log. Connect builds a fresh client
 * and starts a background ping loop that keeps the connected flag current. Typed reads and writes
 * dispatch on the value's TypeCode to the matching client overload, and writes then pass through a
 * read-back check that rewrites and retries before giving up. Every read and write dereferences
 * the client field, so Connect must run first; failures surface as CommunicationException, with
 * most paths logging them first.
 */
using HslCommunication.LogNet;
using HslCommunication.Profinet.Melsec;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace IxdeNex
{
    [Description("三菱MC Qna 1E Binary")]
    public class MelsecA1ENetCommunicator : BaseCommunicator
    {
        /// <summary>
        /// The log is created before validation so that a bad address can be written to this
        /// communicator's own log before the exception is thrown; no network activity happens here.
        /// </summary>
        public MelsecA1ENetCommunicator(string ipAddress, int port, string name)
        {
            // The name becomes the last folder of the log path under the application base
            // directory, so names must be usable as folder names.
            string logFilePath = AppDomain.CurrentDomain.BaseDirectory + "Log_PLCReadWrite\\" + name;
            // Each log file is capped at 1024*1024*10 = 10,485,760 bytes; 100 is passed as the
            // library's file quantity argument.
            _logNet = new LogNetFileSize(logFilePath, 1024 * 1024 * 10, 100);
            // Only literal IPv4 or IPv6 text passes TryParse; a host name such as "plc01" is
            // rejected here.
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
        /// Null until Connect runs; Connect replaces it with a new instance on every call, and the
        /// ping loop compares against it to know when to stop.
        /// </summary>
        private MelsecA1ENet plc;

        private string _ipAddress;
        private int _port;
        /// <summary>
        /// Written both by Connect/Disconnect and by the background ping task, so IsConnected can
        /// change between two calls without any user action.
        /// </summary>
        private bool _connected;
        private string _name;
        private ILogNet _logNet;

        public override ILogNet LogNet => _logNet;
        public override string Name => _name;
        public override bool IsConnected => _connected;

        /// <summary>
        /// Loop flag for the ping task: Connect sets it true before starting the task, Disconnect
        /// and Dispose set it false to end the loop.
        /// </summary>
        private bool _isPing = true;
        /// <summary>
        /// When true, GetResult and WriteCustomer read the address back after each write and retry
        /// until the value matches.
        /// </summary>
        public override bool IsReadAfterWrite { get; set; } = true;
        /// <summary>
        /// Unwraps a library read result, throwing when the operation failed or returned null
        /// content. Because the throws sit inside the try, they are also caught below. Every error
        /// path therefore logs once and leaves as a new ReadFailed exception with the original as
        /// inner. The value comes back boxed, and callers cast it to the concrete type they asked
        /// for.
        /// </summary>
        private object GetContent<T>(HslCommunication.OperateResult<T> operateResult, string address)
        {
            try
            {
                if (!operateResult.IsSuccess)
                {
                    throw new CommunicationException($"数据读取失败，数据类型：【{typeof(T).Name}】，地址：【{address}】，错误信息：【{operateResult.Message}】", CommunicationErrorType.ReadFailed);
                }
                T content = operateResult.Content;
                if (content is null)
                {
                    throw new CommunicationException($"数据读取错误，未取到数据结果，地址：【{address}】", CommunicationErrorType.ReadFailed);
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
        /// Turns a write result into true or an exception. With read-back enabled, it reads the
        /// address up to five times and compares with what was written, rewriting after each of the
        /// first four mismatches, so at most four rewrites follow the first write. Every step is
        /// appended to sb, and the finally block logs sb whether the call succeeds or fails.
        /// </summary>
        private bool GetResult<T>(HslCommunication.OperateResult operateResult, string address, T value)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.AppendLine($"数据写入，地址：【{address}】，写入的数据：【{value}】");
                if (!operateResult.IsSuccess)
                {
                    throw new CommunicationException($"数据写入失败，数据类型：【{typeof(T).Name}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{operateResult.Message}】",
                       CommunicationErrorType.WriteFailed);
                }
                else
                {
                    if (IsReadAfterWrite)
                    {
                        object objActual = null;
                        for (int i = 0; i < 5; i++)
                        {
                            // Arrays are read back by their element type code and length, and
                            // anything else is read as T. Example: an int[3] write reads with
                            // Int32 and length 3, returning an int[] through the array overload.
                            object actValue = value is Array array ? Read(address, Type.GetTypeCode(array.GetType().GetElementType()), (ushort)array.Length) : Read<T>(address);
                            sb.AppendLine($"数据写入后读取，地址：【{address}】，读取的数据：【{actValue}】");
                            objActual = actValue;
                            // StructuralEqualityComparer compares arrays element by element. A
                            // one-element array is compared against its only element, because Read
                            // with length 1 takes the scalar branch. Example: writing new
                            // short[]{7} reads back a boxed short 7, which equals GetValue(0).
                            if (System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(actValue, value is Array { Length: 1 } one ? one.GetValue(0) : value))
                            {
                                sb.AppendLine($"数据写入后读取校验成功，地址：【{address}】，写入的数据：【{value}】，读取的数据：【{actValue}】");
                                return true;
                            }
                            else if (i < 4)
                            {
                                // The rewrite's own result is ignored; the next loop pass judges
                                // success by reading again.
                                Write(address, (object)value);
                            }
                        }
                        // After five mismatched reads, the accumulated trace of every read-back
                        // value becomes the exception message.
                        sb.AppendLine($"数据写入后读取校验失败，地址：【{address}】，写入的数据：【{value}】，读取的数据：【{objActual}】");
                        throw new CommunicationException(sb.ToString(), CommunicationErrorType.WriteFailed);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The exception thrown above also lands here, so its message is kept but it is
                // rewrapped as WriteFailed with the original as inner.
                LogNet.WriteException(Name, ex.Message, ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.WriteFailed, null, ex);
            }
            finally
            {
                // Runs on success and failure alike, so each write leaves one info entry holding
                // the whole write/read-back trace.
                LogNet.WriteInfo(Name, sb.ToString());
            }
        }
        /// <summary>
        /// Chooses the client's Write overload from the runtime TypeCode of the boxed value.
        /// Callers box deliberately so that this overload is picked instead of the public generic
        /// ones.
        /// </summary>
        private HslCommunication.OperateResult Write(string address, object value)
        {
            try
            {
                var type = value.GetType();
                switch (Type.GetTypeCode(type))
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
                        // A byte is widened to a short and occupies one word; the Byte branch of
                        // Read mirrors this by reading an Int16 and narrowing it.
                        return plc.Write(address, (short)Convert.ToByte(value));
                    case TypeCode.String:
                        return plc.Write(address, Convert.ToString(value));
                    case TypeCode.Char:
                        // A char is stored as its UTF-16 code unit in one word; Read's Char branch
                        // reads a UInt16 back and casts it to char.
                        return plc.Write(address, (ushort)Convert.ToChar(value));
                    case TypeCode.Double:
                    case TypeCode.DBNull:
                    case TypeCode.DateTime:
                    default:
                        // Arrays have TypeCode.Object and all land here. A scalar double, DBNull
                        // or DateTime also reaches this branch, matches none of the array tests,
                        // and ends at the TypeError throw below.
                        if (value is int[])
                        {
                            return plc.Write(address, value as int[]);
                        }
                        else if (value is uint[])
                        {
                            return plc.Write(address, value as uint[]);
                        }
                        else if (value is short[])
                        {
                            return plc.Write(address, value as short[]);
                        }
                        else if (value is ushort[])
                        {
                            return plc.Write(address, value as ushort[]);
                        }
                        else if (value is bool[])
                        {
                            return plc.Write(address, value as bool[]);
                        }
                        else if (value is float[])
                        {
                            return plc.Write(address, value as float[]);
                        }
                        else if (value is double[])
                        {
                            return plc.Write(address, value as double[]);
                        }
                        else if (value is byte[])
                        {
                            // A byte array is passed to the raw byte overload, unlike a single
                            // byte, which is widened to a word.
                            return plc.Write(address, value as byte[]);
                        }
                        throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{type.Name}】，地址：【{address}】", CommunicationErrorType.TypeError);
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException(ex.Message, ex.ErrorType);
            }
            catch (Exception ex)
            {
                throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{address}】，地址：【{value}】",
                    CommunicationErrorType.TypeError, null, ex);
            }
        }
        /// <summary>
        /// Reads one value or an array. With length above 1, each branch calls the library's array
        /// overload and returns an array. With length 1, the default, it calls the scalar overload,
        /// and a length of 0 takes this path as well. So Read&lt;T&gt;(address, 1) still yields a
        /// scalar, which the public array method wraps itself.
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
                            return GetContent(plc.ReadInt32(address, length), address);
                        }
                        else
                        {
                            return GetContent(plc.ReadInt32(address), address);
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
                    case TypeCode.Int16:
                        if (length > 1)
                        {
                            return GetContent(plc.ReadInt16(address, length), address);
                        }
                        else
                        {
                            return GetContent(plc.ReadInt16(address), address);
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

                    case TypeCode.Boolean:
                        if (length > 1)
                        {
                            return GetContent(plc.ReadBool(address, length), address);
                        }
                        else
                        {
                            return GetContent(plc.ReadBool(address), address);
                        }

                    case TypeCode.String:
                        if (length > 1)
                        {
                            return GetContent(plc.ReadString(address, length), address);
                        }
                        else
                        {
                            // A single-value string read passes 0 to the library as the length
                            // rather than 1.
                            return GetContent(plc.ReadString(address, 0), address);
                        }
                    case TypeCode.Byte:
                        if (length > 1)
                        {
                            // A byte array is read as raw bytes, while a single byte below is read
                            // as a whole word.
                            return GetContent(plc.Read(address, length), address);
                        }
                        else
                        {
                            // Narrows a one-word read to its low byte in the default unchecked
                            // context; example: a word holding 261 (0x0105) returns 5.
                            return (byte)(short)GetContent(plc.ReadInt16(address), address);
                        }
                    case TypeCode.Char:
                        if (length > 1)
                        {
                            // Char arrays are read as unsigned words and each word is cast to its
                            // char.
                            return Array.ConvertAll((ushort[])GetContent(plc.ReadUInt16(address, length), address), u => (char)u);
                        }
                        else
                        {
                            return (char)(ushort)GetContent(plc.ReadUInt16(address), address);
                        }
                    default:
                        throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{typeCode.ToString()}】，地址：【{address}】", CommunicationErrorType.TypeError);
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException(ex.Message, ex.ErrorType);
            }
            catch (Exception ex)
            {
                throw new CommunicationException("读取数据异常,错误信息:" + ex.Message, CommunicationErrorType.Exception, null, ex);
            }
        }
        /// <summary>
        /// Starts a fire-and-forget task that pings the PLC address every 100 ms and sets
        /// _connected from the ping status. IsConnected therefore tracks reachability rather than
        /// the state of the socket. The client is captured at start, and the loop ends when _isPing
        /// is cleared or a later Connect has replaced plc. That way each reconnect's new loop takes
        /// over from the old one.
        /// </summary>
        private void Ping()
        {
            var client = plc;
            Task.Run(() =>
            {
                // The field is re-read on each pass; once a newer Connect swaps plc, this
                // condition fails and the old task exits.
                while (_isPing && client == plc)
                {
                    try
                    {
                        if (plc.IpAddressPing() == System.Net.NetworkInformation.IPStatus.Success)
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
                        // Any exception from the ping counts as disconnected rather than ending
                        // the loop.
                        _connected = false;
                    }
                    finally
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            });
        }
        /// <summary>
        /// Disposes any previous client, creates a new one from the stored address and port, and
        /// opens the connection. The ping loop starts even when the connection fails, so
        /// IsConnected may later turn true from a successful ping while no socket is open. The
        /// return value is the connection result; only exceptions are wrapped as ConnectError.
        /// </summary>
        public override bool Connect()
        {
            try
            {
                plc?.Dispose();
                plc = new MelsecA1ENet
                {
                    IpAddress = _ipAddress,
                    Port = _port
                };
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
                // Must be set before Ping is started, because a prior Disconnect left it false and
                // the new loop would otherwise exit at once.
                _isPing = true;
                Ping();
                return result.IsSuccess;
            }
            catch (Exception ex)
            {
                LogNet.WriteException(Name, $"PLC连接失败，IP：【{_ipAddress}】，Port：【{_port}】，错误信息：【{ex.Message}】", ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.ConnectError, null, ex);
            }
        }
        /// <summary>
        /// Closes the socket and reports whether the close succeeded, returning false when no
        /// client was ever created or the close throws. The finally block always clears the
        /// connected flag and stops the ping loop. The client object is kept, and a later Connect
        /// disposes it.
        /// </summary>
        public override bool Disconnect()
        {
            try
            {
                if (plc is not null)
                {
                    return plc.ConnectClose().IsSuccess;
                }
                return false;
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
        /// Stops the ping loop, closes the connection and disposes the client. SuppressFinalize
        /// keeps the finalizer below from running Dispose a second time after an explicit call.
        /// </summary>
        public override void Dispose()
        {
            _isPing = false;
            Disconnect();
            plc?.Dispose();
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The length is cast to ushort, so values above 65535 wrap, for example 65536 becomes 0.
        /// </summary>
        public override byte[] Read(string address, int length)
        {
            return (byte[])GetContent(plc.Read(address, (ushort)length), address);
        }
        /// <summary>
        /// The boxed result is unboxed straight to T, so T must be one of the types Read handles:
        /// int, uint, short, ushort, float, double, bool, string, byte or char.
        /// </summary>
        public override T Read<T>(string address)
        {
            return (T)Read(address, Type.GetTypeCode(typeof(T)));
        }
        /// <summary>
        /// An array result is returned as is; a scalar from a length of 1 (or 0) is wrapped, for
        /// example T=short with length 1 gives new short[]{v}.
        /// </summary>
        public override T[] Read<T>(string address, ushort length)
        {
            object data = Read(address, Type.GetTypeCode(typeof(T)), length);
            return data as T[] ?? new[] { (T)data };
        }
        /// <summary>
        /// The type name text is mapped to a TypeCode by SiemensDBDataType.GetTypeCode, and exactly
        /// one value is read.
        /// </summary>
        public override object ReadAsObj(string address, string dataType)
        {
            return Read(address, SiemensDBDataType.GetTypeCode(dataType));
        }
        /// <summary>
        /// Reads a user-defined type through the library's custom reader. A failure already logged
        /// by GetContent is logged again here with the address and rewrapped with the Exception
        /// error type.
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
                throw new CommunicationException(ex.Message, CommunicationErrorType.Exception, null, ex);
            }
        }
        /// <summary>
        /// Delegates to the library's wait, which polls the address at readInterval until it equals
        /// value or waitTimeout passes. Only 16- and 32-bit signed and unsigned integers are
        /// accepted, and any other T throws NotSupportedException. The library's result, including
        /// its elapsed TimeSpan, is returned unchanged.
        /// </summary>
        public override HslCommunication.OperateResult<TimeSpan> Wait<T>(string address, int readInterval, int waitTimeout, T value)
        {
            switch (Type.GetTypeCode(typeof(T)))
            {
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
        /// Raw byte write with no read-back check and no logging. A failed result returns false
        /// instead of throwing; only exceptions from the client are wrapped as WriteFailed.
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
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new CommunicationException("写入数据异常,地址:【" + address + "】,错误信息: " + ex.Message, CommunicationErrorType.WriteFailed, null, ex);
            }
        }
        /// <summary>
        /// Casting to object routes the call to the private type-dispatching Write, and GetResult
        /// then applies the read-back check.
        /// </summary>
        public override bool Write<T>(string address, T value)
        {
            return GetResult(Write(address, (object)value), address, value);
        }
        /// <summary>
        /// The array reaches the default branch of the private Write, and GetResult reads it back
        /// by element type and length.
        /// </summary>
        public override bool Write<T>(string address, T[] values)
        {
            return GetResult(Write(address, (object)values), address, values);
        }
        /// <summary>
        /// Writes a user-defined type, then with read-back enabled reads it up to five times and
        /// compares each public property with StructuralEqualityComparer. The first unequal
        /// property ends that pass and triggers a rewrite, and all equal returns true. Unlike
        /// GetResult, the rewrite also follows the fifth pass, so up to five rewrites can happen. A
        /// type with no public properties never reaches the return inside the loop, so it is
        /// rewritten five times and then throws.
        /// </summary>
        public override bool WriteCustomer<T>(string address, [System.Diagnostics.CodeAnalysis.NotNull] T value)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                var result = plc.WriteCustomer<T>(address, value);
                // The value is serialized to JSON only for the log trace; this line runs after the
                // write has already been sent.
                sb.AppendLine($"数据写入，地址：【{address}】，写入的数据：【{JsonConvert.SerializeObject(value)}】");
                if (result.IsSuccess)
                {
                    if (IsReadAfterWrite)
                    {
                        //实际方式，为了解决PLC通讯读写后，第一次址不一致问题。
                        object objActual = null;
                        for (int i = 0; i < 5; i++)
                        {
                            // A failed read-back throws from ReadCustomer. The outer catch turns
                            // it into WriteFailed instead of letting the loop retry.
                            T actValue = ReadCustomer<T>(address);
                            sb.AppendLine($"数据写入后读取，地址：【{address}】，读取的数据：【{JsonConvert.SerializeObject(actValue)}】");
                            objActual = actValue;
                            var propertyList = typeof(T).GetProperties();
                            for (int j = 0; j < propertyList.Length; j++)
                            {
                                var v1 = propertyList[j].GetValue(value);
                                var v2 = propertyList[j].GetValue(actValue);
                                if (!System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(v1, v2))
                                {
                                    break;
                                }
                                else
                                {
                                    // This success line is appended once per matching property, so
                                    // a type with three matching properties logs it three times.
                                    sb.AppendLine($"数据写入后读取校验成功，地址：【{address}】，写入的数据：【{JsonConvert.SerializeObject(value)}】，读取的数据：【{JsonConvert.SerializeObject(actValue)}】");
                                    if (j == propertyList.Length - 1)
                                    {
                                        return true;
                                    }
                                }
                            }
                            //写入不一致，重复写入
                            plc.WriteCustomer<T>(address, value);
                        }
                        // Reached only after five passes with a mismatch; the last value read is
                        // reported in both the log trace and the exception.
                        sb.AppendLine($"数据写入后读取校验失败，地址：【{address}】，写入的数据：【{JsonConvert.SerializeObject(value)}】，读取的数据：【{JsonConvert.SerializeObject(objActual)}】");
                        throw new CommunicationException($"数据写入后读取校验失败，地址：【{address}】，写入的数据：【{JsonConvert.SerializeObject(value)}】，读取的数据：【{JsonConvert.SerializeObject(objActual)}】", CommunicationErrorType.WriteFailed);
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    throw new CommunicationException($"数据写入失败，数据类型：【{typeof(T).Name}】，地址：【{address}】，写入的数据：【{JsonConvert.SerializeObject(value)}】，错误信息：【{result.Message}】",
                        CommunicationErrorType.WriteFailed);
                }
            }
            catch (Exception ex)
            {
                // Failed writes, failed read-backs and verification failures are all logged here
                // and rewrapped as WriteFailed.
                LogNet.WriteException(Name, ex.Message, ex);
                throw new CommunicationException(ex.Message, CommunicationErrorType.WriteFailed, null, ex);
            }
            finally
            {
                LogNet.WriteInfo(Name, sb.ToString());
            }
        }
        /// <summary>
        /// Maps a case-insensitive type name to a .NET type, converts the value, and writes with
        /// read-back through GetResult: dint to int, dw to uint, int to short, w to ushort, and
        /// float, bool, byte, string as named. Conversion and write share one try block. A write or
        /// verification failure is therefore also reported as a TypeError conversion error.
        /// Example: "int" with 40000 overflows Convert.ToInt16 and throws TypeError.
        /// </summary>
        public override bool WriteObj(string address, string dataType, object value)
        {
            bool result = false;
            // A null dataType throws from ToLower before any case is reached, outside every try
            // block.
            switch (dataType.ToLower())
            {
                case "dint":
                    try
                    {
                        var val = Convert.ToInt32(value);
                        result = GetResult(Write(address, (object)val), address, val);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】",
                                CommunicationErrorType.TypeError, null, ex);
                    }
                    break;
                case "dw":
                    try
                    {
                        var val = Convert.ToUInt32(value);
                        result = GetResult(Write(address, (object)val), address, val);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】",
                                CommunicationErrorType.TypeError, null, ex);
                    }
                    break;
                case "int":
                    try
                    {
                        var val = Convert.ToInt16(value);
                        result = GetResult(Write(address, (object)val), address, val);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】",
                                CommunicationErrorType.TypeError, null, ex);
                    }
                    break;
                case "w":
                    try
                    {
                        var val = Convert.ToUInt16(value);
                        result = GetResult(Write(address, (object)val), address, val);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】",
                                CommunicationErrorType.TypeError, null, ex);
                    }
                    break;
                case "float":
                    try
                    {
                        var val = Convert.ToSingle(value);
                        result = GetResult(Write(address, (object)val), address, val);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】",
                                CommunicationErrorType.TypeError, null, ex);
                    }
                    break;
                case "bool":
                    try
                    {
                        var val = Convert.ToBoolean(value);
                        result = GetResult(Write(address, (object)val), address, val);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】",
                                CommunicationErrorType.TypeError, null, ex);
                    }
                    break;
                case "byte":
                    try
                    {
                        var val = Convert.ToByte(value);
                        result = GetResult(Write(address, (object)val), address, val);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】",
                                CommunicationErrorType.TypeError, null, ex);
                    }
                    break;
                case "string":
                    try
                    {
                        // A null value throws from ToString, and the catch below reports it as a
                        // TypeError.
                        var val = value.ToString();
                        result = GetResult(Write(address, (object)val), address, val);
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationException($"数据类型转换错误，数据类型：【{dataType}】，地址：【{address}】，写入的数据：【{value}】，错误信息：【{ex.Message}】",
                                CommunicationErrorType.TypeError, null, ex);
                    }
                    break;
                // Any unlisted name, such as "double", is rejected with TypeError without touching
                // the PLC.
                default:
                    throw new CommunicationException($"数据类型错误，未定义该PLC数据类型：【{dataType}】，地址：【{address}】", CommunicationErrorType.TypeError);
            }

            return result;
        }
        /// <summary>
        /// Runs Dispose when the object is collected without an explicit Dispose, which stops the
        /// ping loop and closes the client.
        /// </summary>
        ~MelsecA1ENetCommunicator()
        {
            Dispose();
        }
    }
}
