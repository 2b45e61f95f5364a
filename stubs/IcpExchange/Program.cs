// Stand-in for the partner agency's ICP exchange SOAP service, which can't be had here.
// Usage: IcpExchange.exe <listen URL, e.g. http://127.0.0.1:8086/> <cases folder>
using System;
using System.Threading;

namespace IcpExchange
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: IcpExchange.exe <listen URL> <cases folder>");
                return 2;
            }
            using (var server = new IcpExchangeServer(args[0], args[1]))
            {
                Console.WriteLine("ICP exchange stand-in listening on " + args[0] + ", cases in " + args[1]);
                new ManualResetEvent(false).WaitOne();
            }
            return 0;
        }
    }
}
