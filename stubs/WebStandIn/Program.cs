// Runs the web stand-in (see StandIn.cs): dotnet run -- <root> <port> <ca.pem>
using System;
using System.Threading;

namespace WebStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            StandIn.Start(args[0], int.Parse(args[1]), args[2]);
            Console.WriteLine($"serving {args[0]} on 127.0.0.1:{args[1]}, CA certificate in {args[2]}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
