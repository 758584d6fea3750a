/*
 * Sends one named command with an integer value, and an optional argument, to the broker as a
 * single JSON line over a fresh named-pipe connection, then hands the parsed reply to a completion
 * handler. Subclasses can change the command sent through EncodeCommand or the reply handling by
 * replacing mCompletionHandler. The handler is invoked, when set, on each outcome, with null when
 * connecting, writing, reading or parsing fails, and ExecuteAsync returns whether the round trip
 * succeeded.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.log;
using System.IO.Pipes;

namespace StopMotionStudio.Capture.XPC.Commands
{
    class CAXPCCameraCommand : CACameraCommand
    {
        protected Action<CAXPCCameraResult> mCompletionHandler;

        protected int mValue;
        protected string mArg;
        protected string mCommand = "";

        public CAXPCCameraCommand(string command, int value, Action<CAXPCCameraResult> completionHandler)
        {
            this.mCompletionHandler = completionHandler;
            this.mCommand = command;
            this.mValue = value;
        }

        public async override Task<bool> ExecuteAsync()
        {
            string value = this.EncodeCommand();
            return await SendCommand(value, mValue);
        }

        protected virtual string EncodeCommand()
        {
            return mCommand;
        }

        public override string CommandKey
        {
            get
            {
                return this.mCommand;
            }
        }

        /// <summary>
        /// Builds e.g. {"command":"ISO","value":5}, adding "arg" only when mArg is set, as the
        /// picture command does with its folder path.
        /// </summary>
        protected async Task<bool> SendCommand(string command, int value)
        {
            var obj = new Dictionary<string, object>();
            obj.Add("command", command);
            obj.Add("value", value);
            if (mArg != null)
            {
                obj.Add("arg", mArg);
            }
            string jsonRequest = JsonConvert.SerializeObject(obj);

            // A new connection is opened for each command and closed by the using block after one
            // request and one reply; "." means the local machine.
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", "StopMotionStudio_CanonEOSBridge_Pipe", PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                try
                {
                    // Throws TimeoutException if no broker accepts within 2000 ms, which the first
                    // catch turns into a null result.
                    await client.ConnectAsync(2000); // ms timeout
                    using (var reader = new StreamReader(client))
                    using (var writer = new StreamWriter(client))
                    {
                        // AutoFlush makes WriteLineAsync send the request before the code waits
                        // for the reply line.
                        writer.AutoFlush = true;

                        // Send the request
                        await writer.WriteLineAsync(jsonRequest);

                        // Wait for response
                        string jsonResponse = await reader.ReadLineAsync();
                        // The broker has to answer with one JSON object on a single line, since
                        // exactly one line is read.
                        CAXPCCameraResult result = new CAXPCCameraResult(JsonConvert.DeserializeObject<Dictionary<string, Object>>(jsonResponse));

                        // When the connection or read fails, the handler gets a null result.
                        this.mCompletionHandler?.Invoke(result);
                    }
                }
                catch (TimeoutException ex)
                {
                    DLog.Debug("Error: Broker is not running.");
                    this.mCompletionHandler?.Invoke(null);
                    // Returns false so callers can tell failure from success by the
                    // return value.
                    return false;
                }
                catch (Exception ex)
                {
                    DLog.Debug("Error: " + ex.Message);
                    this.mCompletionHandler?.Invoke(null);
                    return false;
                }
            }

            // Reached only after the handler has received a parsed reply.
            return true;
        }
    }
}
