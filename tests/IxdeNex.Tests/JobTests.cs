using System.Text;
using HslCommunication;
using PlcSimulator;

namespace IxdeNex.Tests
{
    /// <summary>
    /// 每个测试对一个进程内的PLC替身
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own simulator. Dispose
        /// stops it.
        /// </summary>
        private readonly PlcServer _server = new PlcServer(0);

        public void Dispose() => _server.Dispose();

        private BaseCommunicator Connect(string kind, string name = null)
        {
            BaseCommunicator communicator = Communicators.Create(kind, "127.0.0.1", _server.Port, name);
            Assert.True(communicator.Connect());
            return communicator;
        }

        private static void RoundTrip<T>(BaseCommunicator communicator, string address, T value)
        {
            Assert.True(communicator.Write(address, value));
            Assert.Equal(value, communicator.Read<T>(address));
        }

        [Theory]
        [MemberData(nameof(Communicators.All), MemberType = typeof(Communicators))]
        public void TypedValues_WriteThenRead(string kind)
        {
            using BaseCommunicator communicator = Connect(kind);
            string address = Communicators.Address(kind);
            // Every value overwrites the same address. Each value lies outside the range of the
            // smaller types: 70000 and 65000 exceed short, and 4000000000 exceeds int. A
            // truncating write therefore fails the equality check.
            RoundTrip(communicator, address, 70000);
            RoundTrip(communicator, address, (short)-12);
            RoundTrip(communicator, address, (ushort)65000);
            RoundTrip(communicator, address, 4000000000u);
            RoundTrip(communicator, address, 3.25f);
            RoundTrip(communicator, address, true);
            RoundTrip(communicator, address, (byte)200);
            RoundTrip(communicator, address, 'Q');
            if (kind == "Siemens")
            {
                // DB1.1 must still hold 2 after a char is written at DB1.0. So on Siemens a char
                // takes exactly one byte.
                Assert.True(communicator.Write("DB1.1", (byte)2));
                RoundTrip(communicator, address, 'Q');
                Assert.Equal((byte)2, communicator.Read<byte>("DB1.1"));
            }
        }

        [Theory]
        [MemberData(nameof(Communicators.All), MemberType = typeof(Communicators))]
        public void String_WriteThenRead(string kind)
        {
            using BaseCommunicator communicator = Connect(kind);
            RoundTrip(communicator, Communicators.Address(kind), "IxdeNex");
        }

        [Theory]
        [MemberData(nameof(Communicators.All), MemberType = typeof(Communicators))]
        public void Array_WriteThenRead(string kind)
        {
            using BaseCommunicator communicator = Connect(kind);
            string address = Communicators.Address(kind);
            Assert.True(communicator.Write<short>(address, new short[] { 1, 2, 3 }));
            Assert.Equal(new short[] { 1, 2, 3 }, communicator.Read<short>(address, 3));
            // Reading fewer elements than were written returns just the leading ones.
            Assert.Equal(new short[] { 1 }, communicator.Read<short>(address, 1));
            Assert.True(communicator.Write<short>(address, new short[] { 4 }));
            Assert.True(communicator.Write<double>(address, new double[] { 1.5, 2.5 }));
            Assert.True(communicator.Write(address, "OK"));
            // A string read with count 2 yields one string, "OK", not two.
            Assert.Equal(new[] { "OK" }, communicator.Read<string>(address, 2));
            // These two kinds rewrite the characters as one ushort each. The others must read the
            // string "OK" just written back as the chars 'O' and 'K'.
            if (kind is "ModbusTcp" or "MelsecA1E")
            {
                Assert.True(communicator.Write<ushort>(address, new ushort[] { 'O', 'K' }));
            }
            Assert.Equal(new[] { 'O', 'K' }, communicator.Read<char>(address, 2));
        }

        [Theory]
        [MemberData(nameof(Communicators.All), MemberType = typeof(Communicators))]
        public void ByTypeName_WriteObjThenReadAsObj(string kind)
        {
            using BaseCommunicator communicator = Connect(kind);
            string address = Communicators.Address(kind);
            Assert.True(communicator.WriteObj(address, "dint", "42"));
            // The type name "dint" parses "42" into an int, and ReadAsObj returns it boxed as 42.
            Assert.Equal(42, communicator.ReadAsObj(address, "dint"));
        }

        [Theory]
        [MemberData(nameof(Communicators.All), MemberType = typeof(Communicators))]
        public void ByTypeName_Mistakes_ThrowTypeError(string kind)
        {
            using BaseCommunicator communicator = Connect(kind);
            string address = Communicators.Address(kind);
            // "lreal" is an unknown type name for every kind, and "abc" does not parse as a dint.
            // Both must give TypeError rather than false.
            Assert.Equal(CommunicationErrorType.TypeError, Assert.Throws<CommunicationException>(() => communicator.WriteObj(address, "lreal", "1")).ErrorType);
            Assert.Equal(CommunicationErrorType.TypeError, Assert.Throws<CommunicationException>(() => communicator.WriteObj(address, "dint", "abc")).ErrorType);
            Assert.Equal(CommunicationErrorType.TypeError, Assert.Throws<CommunicationException>(() => communicator.ReadAsObj(address, "lreal")).ErrorType);
        }

        [Theory]
        [MemberData(nameof(Communicators.All), MemberType = typeof(Communicators))]
        public void RawBytes_WriteThenRead(string kind)
        {
            using BaseCommunicator communicator = Connect(kind);
            string address = Communicators.Address(kind);
            byte[] data = { 1, 2, 3, 250 };
            Assert.True(communicator.Write(address, data));
            Assert.Equal(data, communicator.Read(address, data.Length));
        }

        /// <summary>
        /// The layout is 12 bytes, matching ReadCount: 8 ASCII name bytes padded with NULs, 2 bytes
        /// of Count in machine byte order, then 2 bytes of Code. Name must be at most 8 characters
        /// and Code exactly 2 bytes for ToSource to give 12.
        /// </summary>
        public class Recipe : IDataTransfer
        {
            [DataLength(8)]
            public string Name { get; set; }

            public short Count { get; set; }

            public byte[] Code { get; set; }

            public ushort ReadCount => 12;

            public void ParseSource(byte[] Content)
            {
                // Trimming the NUL padding lets "Pump" read back unchanged.
                Name = Encoding.ASCII.GetString(Content, 0, 8).TrimEnd('\0');
                Count = BitConverter.ToInt16(Content, 8);
                Code = Content[10..12];
            }

            public byte[] ToSource() => Encoding.ASCII.GetBytes(Name.PadRight(8, '\0')).Concat(BitConverter.GetBytes(Count)).Concat(Code).ToArray();
        }

        [Theory]
        [InlineData("Siemens")]
        [InlineData("AllenBradley")]
        [InlineData("MelsecCip")]
        [InlineData("MelsecA1E")]
        public void CustomStructure_WriteThenRead(string kind)
        {
            using BaseCommunicator communicator = Connect(kind);
            string address = Communicators.Address(kind);
            Assert.True(communicator.WriteCustomer(address, new Recipe { Name = "Pump", Count = 7, Code = new byte[] { 3, 4 } }));
            Recipe read = communicator.ReadCustomer<Recipe>(address);
            Assert.Equal("Pump", read.Name);
            Assert.Equal(7, read.Count);
            Assert.Equal(new byte[] { 3, 4 }, read.Code);
            // With the simulator stopped, the next structure read must throw instead of returning
            // stale data.
            _server.Dispose();
            Assert.Throws<CommunicationException>(() => communicator.ReadCustomer<Recipe>(address));
        }

        [Theory]
        [MemberData(nameof(Communicators.All), MemberType = typeof(Communicators))]
        public void Wait_ForWrittenValue_SucceedsAndForOtherValue_TimesOut(string kind)
        {
            using BaseCommunicator communicator = Connect(kind);
            string address = Communicators.Address(kind);
            Assert.True(communicator.Write<short>(address, 10));
            // The third argument is the timeout in milliseconds. The last argument is the awaited
            // value.
            Assert.True(communicator.Wait<short>(address, 10, 1000, 10).IsSuccess);
            Assert.True(communicator.Write(address, 70000));
            // 70000 does not fit in a short, so success shows the wait compares the full 32-bit
            // value.
            Assert.True(communicator.Wait<int>(address, 10, 500, 70000).IsSuccess);
            DateTime start = DateTime.Now;
            // 11 is never written, so this wait must fail, and no sooner than its 200 ms timeout.
            OperateResult<TimeSpan> result = communicator.Wait<short>(address, 10, 200, 11);
            Assert.False(result.IsSuccess);
            Assert.True((DateTime.Now - start).TotalMilliseconds >= 200);
        }

        [Theory]
        [MemberData(nameof(Communicators.All), MemberType = typeof(Communicators))]
        public void Write_IsLogged(string kind)
        {
            string name = kind + Guid.NewGuid().ToString("N");
            using BaseCommunicator communicator = Connect(kind, name);
            string address = Communicators.Address(kind);
            Assert.True(communicator.Write(address, 4321));
            // Logs go under the base directory in a folder named after the communicator. All files
            // there are joined so the entries can be found regardless of which file holds them.
            string folder = AppDomain.CurrentDomain.BaseDirectory + "Log_PLCReadWrite\\" + name;
            string log = string.Concat(Directory.GetFiles(folder).Select(File.ReadAllText));
            Assert.Contains($"数据写入，地址：【{address}】，写入的数据：【4321】", log);
            // A write is expected to read the value back and log that read as well.
            Assert.Contains($"数据写入后读取，地址：【{address}】，读取的数据：【4321】", log);
        }

        [Theory]
        [MemberData(nameof(Communicators.All), MemberType = typeof(Communicators))]
        public void ReadAndWrite_AfterPlcStopped_Throw(string kind)
        {
            using BaseCommunicator communicator = Connect(kind);
            // Once the PLC is gone, both read and write must throw CommunicationException rather
            // than return false or a default.
            _server.Dispose();
            Assert.Throws<CommunicationException>(() => communicator.Read<short>(Communicators.Address(kind)));
            Assert.Throws<CommunicationException>(() => communicator.Write<short>(Communicators.Address(kind), 1));
        }
    }
}
