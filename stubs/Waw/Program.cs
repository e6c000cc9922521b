// Stand-in for the companion program (waw.exe): serves the pipe "wlanpipe" until a client has
// sent Exit and closed its end. Its command-line options are not read.
namespace Waw
{
    public static class Program
    {
        public static void Main()
        {
            WawServer.Run();
        }
    }
}
