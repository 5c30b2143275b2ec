// 替身：代替一台PLC。在 127.0.0.1 上监听，每个区域名一块补零的字节区，写入时自动增长。
// 请求与回答各占一行："R <区域> <偏移> <字节数>" 回答 "OK <十六进制字节>"；
// "W <区域> <偏移> <十六进制字节>" 回答 "OK"；无法处理的请求回答 "ERR <原因>"。
using System.Net;
using System.Net.Sockets;

namespace PlcSimulator
{
    public class PlcServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly Dictionary<string, byte[]> _areas = new Dictionary<string, byte[]>();
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        /// <param name="port">端口，0 表示任意空闲端口</param>
        public PlcServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptAsync);
        }

        /// <summary>
        /// 实际监听的端口
        /// </summary>
        public int Port { get; }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_clients)
                {
                    _clients.Add(client);
                }
                _ = Task.Run(() => ServeAsync(client));
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            try
            {
                using StreamReader reader = new StreamReader(client.GetStream());
                using StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    await writer.WriteLineAsync(Answer(line));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// 回答一行请求
        /// </summary>
        private string Answer(string line)
        {
            string[] parts = line.Split(' ');
            if (parts.Length != 4 || !int.TryParse(parts[2], out int offset) || offset < 0)
            {
                return "ERR 无法识别的请求：" + line;
            }
            lock (_areas)
            {
                byte[] area = _areas.GetValueOrDefault(parts[1], Array.Empty<byte>());
                if (parts[0] == "R" && int.TryParse(parts[3], out int count) && count >= 0)
                {
                    byte[] data = new byte[count];
                    Array.Copy(area, Math.Min(offset, area.Length), data, 0, Math.Max(0, Math.Min(count, area.Length - offset)));
                    return ("OK " + Convert.ToHexString(data)).Trim();
                }
                if (parts[0] == "W")
                {
                    byte[] data;
                    try
                    {
                        data = Convert.FromHexString(parts[3]);
                    }
                    catch (FormatException)
                    {
                        return "ERR 数据不是十六进制：" + parts[3];
                    }
                    if (area.Length < offset + data.Length)
                    {
                        Array.Resize(ref area, offset + data.Length);
                    }
                    data.CopyTo(area, offset);
                    _areas[parts[1]] = area;
                    return "OK";
                }
                return "ERR 无法识别的请求：" + line;
            }
        }

        /// <summary>
        /// 停止监听并断开所有客户端
        /// </summary>
        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
            {
                _clients.ForEach(client => client.Close());
            }
        }
    }
}
