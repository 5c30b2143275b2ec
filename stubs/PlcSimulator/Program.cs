// 替身：代替一台PLC。用法：dotnet run --project stubs/PlcSimulator -- <端口>（0 表示任意空闲端口）
using PlcSimulator;

PlcServer server = new PlcServer(args.Length > 0 ? int.Parse(args[0]) : 0);
Console.WriteLine($"PLC替身已在 127.0.0.1:{server.Port} 监听");
Thread.Sleep(Timeout.Infinite);
