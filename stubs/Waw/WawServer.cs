// Stand-in for the companion program (waw.exe): the server end of the local pipe "wlanpipe". It
// reads each WawCommand and answers with the same command and a result. It never closes the pipe
// first: after Exit it waits for the client to close its end, then ends.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WlanWizard.Lib.Common.Data.Command;
using WlanWizard.Lib.Common.Data.Wlan;

namespace Waw
{
    public static class WawServer
    {
        private const string PipeName = "wlanpipe";

        /// <summary>
        /// Serves one client at a time and returns once a client that sent Exit has closed its end.
        /// </summary>
        public static void Run()
        {
            bool exit = false;
            while (!exit)
            {
                using (var pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1))
                {
                    pipe.WaitForConnection();
                    exit = Serve(pipe);
                }
            }
        }

        private static bool Serve(NamedPipeServerStream pipe)
        {
            bool exit = false;
            CancellationTokenSource userSetup = null;
            var reader = new JsonTextReader(new StreamReader(pipe, Encoding.ASCII)) { SupportMultipleContent = true };
            // Reads until the client closes its end; commands may arrive back to back.
            while (reader.Read())
            {
                var command = new JsonSerializer().Deserialize<WawCommand>(reader);
                switch (command.Command)
                {
                    case Command.FirstSetup:
                        Answer(pipe, Command.FirstSetup, WawResult.Success);
                        break;
                    case Command.UserSetup:
                        userSetup = new CancellationTokenSource();
                        var token = userSetup.Token;
                        Task.Delay(1000, token).ContinueWith(t => Answer(pipe, Command.UserSetup, t.IsCanceled ? WawResult.Canceled : WawResult.Success));
                        break;
                    case Command.UserSetupCancel:
                        userSetup?.Cancel();
                        break;
                    case Command.SendWlanSettings:
                        bool valid = !string.IsNullOrEmpty(command.Ssid) && (command.Auth == WlanSettingConstants.OPEN || !string.IsNullOrEmpty(command.Key));
                        Answer(pipe, Command.SendWlanSettings, valid ? WawResult.Success : WawResult.Failed);
                        break;
                    case Command.Exit:
                        exit = true;
                        break;
                }
            }
            return exit;
        }

        private static void Answer(Stream pipe, Command command, WawResult result)
        {
            var bytes = Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(new WawCommand { Command = command, Result = result }));
            lock (pipe)
            {
                try
                {
                    pipe.Write(bytes, 0, bytes.Length);
                    pipe.Flush();
                }
                catch (Exception)
                {
                    // The client has gone; nothing is waiting for this answer.
                }
            }
        }
    }
}
