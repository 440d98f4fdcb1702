// Stand-in for the LCP100 display controller, which these machines lack: answers the driver's
// request frames over TCP on this machine's loopback and keeps pages in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ixsalia.Communication;

// Serves loopback clients one at a time on the port in the first argument, answering each request
// frame with one frame; pages stored by 'p' persist across connections, and 's' or 'l' return NAK
// unless every page in range exists.
var ack = new byte[] { 0x06 };
var nak = new byte[] { 0x15 };
var pages = new Dictionary<int, byte[]>();

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine($"LCP100 stand-in listening on {listener.LocalEndpoint}");
while (true)
{
    using var client = listener.AcceptTcpClient();
    var stream = client.GetStream();
    var reader = new DataFrameReader(stream);
    var writer = new DataFrameWriter(stream);
    byte[] request;
    while ((request = reader.Read()) != null)
    {
        writer.Write(Answer(request));
    }
}

byte[] Answer(byte[] request)
{
    int first = request.Length >= 3 ? (request[1] << 8) + request[2] : 0;
    var range = request.Length == 5 ? Enumerable.Range(first, (request[3] << 8) + request[4]) : null;
    switch (request.FirstOrDefault())
    {
        case (byte)'v' when request.Length == 1:
            return new byte[] { 1, 0 };
        case 0x65 when request.Length == 1:
            Console.WriteLine("display cleared");
            return ack;
        case 0x74 when request.Length == 1:
            Console.WriteLine("test image shown");
            return ack;
        case 0x63 when request.Length == 2:
            Console.WriteLine($"command 0x{request[1]:X2}");
            return ack;
        case 0x64 when request.Length == 2:
            Console.WriteLine($"data 0x{request[1]:X2}");
            return ack;
        case 0x7A when request.Length == 2 && request[1] <= 1:
            Console.WriteLine(request[1] == 1 ? "backlight on" : "backlight off");
            return ack;
        case (byte)'p' when request.Length >= 3:
            pages[first] = request.Skip(3).ToArray();
            Console.WriteLine($"page {first} saved, {pages[first].Length} bytes");
            return ack;
        case (byte)'s' when range != null && range.All(pages.ContainsKey):
            Console.WriteLine($"pages {first} to {first + range.Count() - 1} shown");
            return ack;
        case (byte)'l' when range != null && range.All(pages.ContainsKey):
            return range.SelectMany(page => pages[page]).ToArray();
        default:
            return nak;
    }
}
