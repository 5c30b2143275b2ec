using IxdeNex;

namespace IxdeNex.Tests
{
    /// <summary>
    /// 六种通讯类及各自的地址形式
    /// </summary>
    public static class Communicators
    {
        /// <summary>
        /// The six kind names. Create maps any name not listed to InovanceTcp, and Address maps it
        /// to "D100", so a misspelt kind quietly tests Inovance.
        /// </summary>
        public static readonly TheoryData<string> All = new TheoryData<string> { "Siemens", "AllenBradley", "MelsecCip", "MelsecA1E", "ModbusTcp", "Inovance" };

        public static BaseCommunicator Create(string kind, string ipAddress, int port, string name = null)
        {
            // The random suffix keeps each instance's name unique. Write_IsLogged reads a log
            // folder named after it, so a shared name would mix logs across tests.
            name ??= kind + Guid.NewGuid().ToString("N");
            switch (kind)
            {
                case "Siemens": return new SiemensEthernetCommunicator(ipAddress, port, name);
                case "AllenBradley": return new AllenBrandlyEtherNetCommunicator(ipAddress, port, name);
                case "MelsecCip": return new MelsecEtherNetCommunicator(ipAddress, port, name);
                case "MelsecA1E": return new MelsecA1ENetCommunicator(ipAddress, port, name);
                case "ModbusTcp": return new ModbusTcp(ipAddress, port, name);
                default: return new InovanceTcp(ipAddress, port, name);
            }
        }

        public static string Address(string kind)
        {
            switch (kind)
            {
                case "Siemens": return "DB1.0";
                case "AllenBradley":
                case "MelsecCip": return "Tag1";
                case "ModbusTcp": return "100";
                default: return "D100";
            }
        }
    }
}
