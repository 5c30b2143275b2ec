using IxdeNex;

// 用法：dotnet run --project example/IxdeNex.Example -- <kind> <ip> <port> <address>
// kind：Siemens、AllenBradley、MelsecCip、MelsecA1E、ModbusTcp、Inovance
string kind = args[0];
string ipAddress = args[1];
int port = int.Parse(args[2]);
string address = args[3];

BaseCommunicator communicator = kind switch
{
    "Siemens" => new SiemensEthernetCommunicator(ipAddress, port, "Example"),
    "AllenBradley" => new AllenBrandlyEtherNetCommunicator(ipAddress, port, "Example"),
    "MelsecCip" => new MelsecEtherNetCommunicator(ipAddress, port, "Example"),
    "MelsecA1E" => new MelsecA1ENetCommunicator(ipAddress, port, "Example"),
    "ModbusTcp" => new ModbusTcp(ipAddress, port, "Example"),
    "Inovance" => new InovanceTcp(ipAddress, port, "Example"),
    _ => throw new ArgumentException($"未知的通讯类：【{kind}】")
};

using (communicator)
{
    if (!communicator.Connect())
    {
        Console.WriteLine($"PLC连接失败，IP：【{ipAddress}】，Port：【{port}】");
        return 1;
    }

    communicator.Write<int>(address, 1234);
    Console.WriteLine($"Read<int>：【{communicator.Read<int>(address)}】");

    communicator.WriteObj(address, "float", 12.5f);
    Console.WriteLine($"ReadAsObj float：【{communicator.ReadAsObj(address, "float")}】");
}
return 0;
