// The libraries' example: drives an LCP100 at the host and port given on the command line.
using System;
using System.Net.Sockets;
using Ixsalia.LCP100;

// args[0] is the host and args[1] the port; a missing argument or a port that is not a number
// throws here, before anything is sent.
using var client = new TcpClient(args[0], int.Parse(args[1]));
var lcp = new LCP100(client.GetStream());

var version = lcp.GetVersion();
Console.WriteLine($"GetVersion: {version.Major}.{version.Minor}");
Console.WriteLine($"SwitchBacklightOn: {lcp.SwitchBacklightOn()}");
Console.WriteLine($"ClearDisplay: {lcp.ClearDisplay()}");
Console.WriteLine($"ShowTestImage: {lcp.ShowTestImage()}");
Console.WriteLine($"SendCommand: {lcp.SendCommand(0xAF)}");
Console.WriteLine($"SendData: {lcp.SendData(0x10)}");
// Page 0 gets four bytes and page 1 gets two, so the ShowPage and LoadPage calls on the next
// lines, starting at page 0, cover both saved pages.
Console.WriteLine($"SavePage 0: {lcp.SavePage(0, new byte[] { 0x01, 0x02, 0x10, 0xFF })}");
Console.WriteLine($"SavePage 1: {lcp.SavePage(1, new byte[] { 0xAA, 0xBB })}");
Console.WriteLine($"ShowPage 0, 2: {lcp.ShowPage(0, 2)}");
// BitConverter.ToString prints the returned bytes as hyphen-separated hex pairs.
Console.WriteLine($"LoadPage 0, 2: {BitConverter.ToString(lcp.LoadPage(0, 2))}");
// Page 7 is never saved in this run.
Console.WriteLine($"ShowPage 7, 1: {lcp.ShowPage(7, 1)}");
Console.WriteLine($"SwitchBacklightOff: {lcp.SwitchBacklightOff()}");
