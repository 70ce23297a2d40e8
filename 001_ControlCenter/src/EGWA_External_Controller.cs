/*
 * Listens on a named pipe for newline-separated integer commands and raises an event for each
 * valid control operation. The constructor starts the listener on the thread pool. The listener
 * accepts one client at a time, reads lines until that client closes, then disconnects and waits
 * for the next client.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace ControlCenter
{
    public class EGWA_External_Controller
    {
        public enum ControlOperation
        {
            DoNothing = 0,
            Maximize = 1,
            Close = 2,
            CloseAndTurnOffAllLights = 3,
            /// <summary>
            /// Upper-bound sentinel: only values strictly between DoNothing and this one, that is 1
            /// to 3, are accepted.
            /// </summary>
            DoNothingMaxOp
        }

        public delegate void PassOperation(ControlOperation op);
        /// <summary>
        /// Raised on the listener's thread-pool thread, not on the caller's thread.
        /// </summary>
        public event PassOperation OnCommandReceived;

        public const string EGWA_EXTERNAL_CONTROLLER_TOKEN = "egwa_control_pipe";
        private readonly Task _listenerTask;

        public EGWA_External_Controller()
        {
            // Listening begins as soon as an instance exists; the task is stored but never
            // awaited.
            _listenerTask = Task.Run(EGWA_CommandWatcherAsync);
        }

        // Async background loop
        public async Task EGWA_CommandWatcherAsync()
        {
            try
            {
                // With only one server instance allowed, a second listener on the same name fails
                // to open the pipe, and the outer IOException catch ends that listener.
                using (var server = new NamedPipeServerStream(
                    EGWA_EXTERNAL_CONTROLLER_TOKEN,
                    PipeDirection.In,
                    maxNumberOfServerInstances: 1,
                    transmissionMode: PipeTransmissionMode.Byte,
                    options: PipeOptions.Asynchronous))
                using (var reader = new StreamReader(server))
                {
                    while (true)
                    {
                        try
                        {
                            // Wait for client asynchronously instead of blocking
                            await server.WaitForConnectionAsync();

                            string command;
                            while ((command = await reader.ReadLineAsync()) != null)
                            {
                                // For example, "2" becomes Close, while "0", "4" or "abc" are
                                // silently dropped.
                                if (int.TryParse(command, out int opVal) && opVal > (int)ControlOperation.DoNothing && opVal < (int)ControlOperation.DoNothingMaxOp)
                                {
                                    OnCommandReceived?.Invoke((ControlOperation)opVal);
                                }
                            }

                            // Disconnecting lets the same pipe accept the next client.
                            server.Disconnect();
                        }
                        catch (Exception)
                        {
                            // Any error, retry
                            try { server.Disconnect(); } catch (Exception) { }
                        }
                    }
                }
            }
            catch (IOException)
            {
                // Listener stopped loop entirely
            }
        }
    }
}
