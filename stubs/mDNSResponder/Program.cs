// Stand-in for Apple's Bonjour daemon, mDNSResponder.exe, which BrowserForm starts as
// "mDNSResponder.exe -server" from its own folder and kills when its window closes. It does
// nothing but stay running until it is killed: the ZeroconfService stand-in speaks multicast DNS itself.
using System.Threading;

namespace mDNSResponder
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
