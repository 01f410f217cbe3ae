using RenviVik.Core.HelperClasses;
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

namespace BelroNor.Pipes
{
    // This class provides common pipe functionality. It can be derived from to create a specific pipe used for the specific
    // purpose provided by derived class.
    // Currently, AudioPipeManager derives from it - it handles audio part of the pipe, i.e. loading and playing audio files needed for ATIS
    // NOTE: this class acts as a singleton: it's initiated by the adapter, and then kept alive for the duration of the simulation
    //       no instance of this class is created per single pipe message
    internal class BasePipeManager: IDisposable
    {
        protected readonly IMessageLogger logger;
        protected readonly bool verboseLog;
        /// <summary>
        /// This field is never read or assigned anywhere in the class.
        /// </summary>
        object pipeLocker = null;
        private delegate string ProcessMessage(string message);

        // this function calls a callback to ProcessRequest defined by the derived class
        // for example, for picking the right sound, populating sound/wav collections, and playing.
        // it's a virtual function as each derived class has its own implementation based on the operation it does
        public virtual string HandleRequest(string request)
        {
            return null;
        }

        // function is used as common interface for all pipe classes to get the proper pipe name based on what exactly the particular pipe class does
        protected virtual string GetPipeName()
        {
            return null;
        }

        // protected constructor - only derived classes can create an instance
        protected BasePipeManager(IMessageLogger logger, bool verboseLog)
        {
            this.logger = logger;
            this.verboseLog = verboseLog;
        }

        // creates a new thread to start and listen to the pipe and wait for requests
        // In case ATIS plugin runs its own instance of message loop and keeps it alive, for the duration of the simulator
        // This function gets called right as the plugin is loaded, to initialize all the classes, listed in the RenviVikAdapter.dll.config under <setup><dlls>
        public void Initialize()
        {
            try
            {
                // IMPORTANT: This sleep needs to be here, as otherwise PilotsDeck plugin just doesn't  load, it hangs
                System.Threading.Thread.Sleep(2000);

                // Listen returns at once after starting the task, so only the sleeps delay
                // Initialize.
                Listen(GetPipeName(), HandleRequest);

                // IMPORTANT: This sleep needs to be here, as otherwise PilotsDeck plugin ... you guessed it - just doesn't  load, it hangs
                System.Threading.Thread.Sleep(2000);
            }
            catch (Exception ex)
            {
                logger.LogMessage(ex.Message + " " + ex.StackTrace);
            }

        }

        void Listen(string pipeName, ProcessMessage processMessageCallBack)
        {
            // Task.Factory.StartNew is reasonably new; for old-school approach @see https://msdn.microsoft.com/en-us/library/kebdhday(v=VS.80).aspx
            // note the "async" followed by Task i.e. "async Task" - this is a special async keyword which tells the compiler to wait for the "await" keyword.
            Task.Factory.StartNew(async () =>
            {
                // OK to ignore the warning about awaiting - we don't care, as long as pipe has been created, the async part can just be "fire and forget"
                // in other words, we don't care when it finishes, as long it waits for connection first
                await HandleRequestAsync(pipeName, processMessageCallBack, logger, verboseLog);
            });
        }

        // sometimes processes such as LM Connect, "rely" on pipe for getting their messages in, and so they won't be able to get access to the pipe unless the
        // pipe acces rights are set up properly and these processes run in the same security context as the FlightPlanPanel.dll
        // To accommodate for such possibility, we're by default setting up pipe access rights via PipeAccessRule based on various pre-defined types of identity;
        // at the same time continuing the attempt in case of an exception
        private static PipeSecurity SetPipeAccessRules(IMessageLogger logger, bool verboseLog)
        {
            if (verboseLog)
            {
                logger.LogMessage("Attempting to set pipe access rules...");
            }

            // Each rule is added in its own try block, so one identity that fails to resolve only
            // drops that rule and the others still apply.
            PipeSecurity newPipeSecurity = new PipeSecurity();

            // this rule is added because Virtural Radar Server runs in a different user account than a normal (non-priviledged user) and so
            // if we add only a rude with an actual name (1st option below), that's not enough and it won't be able to access the pipe. That's
            // because Windows Builtin groups, e.g. "weird" accounts like Virtual Radar Server DEFAULT ones, are different than regular user
            // accounts such as yours and mine
            // That's why we need to add this rule (adding the WellKnownSidType.BuiltinUsersSid rule)
            try
            {
                PipeAccessRule everyoneInBuiltinUsersGroup = new PipeAccessRule(
                        new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow);

                newPipeSecurity.AddAccessRule(everyoneInBuiltinUsersGroup);
            }
            catch (Exception ex2)
            {
                // continue - if this fails, we need to keep going 
                logger.LogMessage("Could not set pipe access rule 1: " + ex2.Message);
            }

            // 1. accessRule for currently logged in user
            // THIS RULE IS FOR THE CURRENT USER TO HAVE A PIPE WITH A FULL CONTROL ACCESS
            try
            {
                // The current user gets FullControl, while every other rule only gets ReadWrite.
                PipeAccessRule everyoneInCurrentUserGroup = new PipeAccessRule(Environment.UserDomainName + "\\" + Environment.UserName,
                        PipeAccessRights.FullControl, AccessControlType.Allow);

                newPipeSecurity.AddAccessRule(everyoneInCurrentUserGroup);
            }
            catch (Exception ex)
            {
                // continue - if this fails, we need to keep going 
                logger.LogMessage("Could not set pipe access rule 3: " + ex.Message);
            }

            // callers from other machines are refused: the pipe serves the processes on this one
            try
            {
                PipeAccessRule everyoneOnTheNetwork = new PipeAccessRule(
                        new SecurityIdentifier(WellKnownSidType.NetworkSid, null), PipeAccessRights.FullControl, AccessControlType.Deny);

                newPipeSecurity.AddAccessRule(everyoneOnTheNetwork);
            }
            catch (Exception ex2)
            {
                // continue - if this fails, we need to keep going 
                logger.LogMessage("Could not set pipe access rule 4: " + ex2.Message);
            }

            try
            {
                PipeAccessRule everyoneInAllLocalUserGroup = new PipeAccessRule(
                        new SecurityIdentifier(WellKnownSidType.LocalSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow);

                newPipeSecurity.AddAccessRule(everyoneInAllLocalUserGroup);
            }
            catch (Exception ex2)
            {
                // continue - if this fails, we need to keep going 
                logger.LogMessage("Could not set pipe access rule 5: " + ex2.Message);
            }

            try
            {
                // AccountDomainSid comes from the current user's SID, and the
                // AccountAdministratorSid and AuthenticatedUserSid rules below are built with it.
                WindowsIdentity _currentDomainAccount = WindowsIdentity.GetCurrent();

                if (_currentDomainAccount.User != null)
                {
                    PipeAccessRule everyoneInCurrentDomain = new PipeAccessRule(
                        new SecurityIdentifier(WellKnownSidType.AccountAdministratorSid, _currentDomainAccount.User.AccountDomainSid), PipeAccessRights.ReadWrite, AccessControlType.Allow);

                    newPipeSecurity.AddAccessRule(everyoneInCurrentDomain);
                }
                else
                {
                    logger.LogMessage(string.Format("Unable to set pipeAcessRule. Current identity user is null: {0}", _currentDomainAccount));
                }
            }
            catch (Exception ex2)
            {
                // continue - if this fails, we need to keep going 
                logger.LogMessage("Could not set pipe access rule 6: " + ex2.Message);
            }

            try
            {
                WindowsIdentity _currentDomainAccount = WindowsIdentity.GetCurrent();

                if (_currentDomainAccount.User != null)
                {
                    PipeAccessRule everyoneInAuthenticatedUsers = new PipeAccessRule(
                        new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, _currentDomainAccount.User.AccountDomainSid), PipeAccessRights.ReadWrite, AccessControlType.Allow);

                    newPipeSecurity.AddAccessRule(everyoneInAuthenticatedUsers);
                }
                else
                {
                    logger.LogMessage(string.Format("Unable to set pipeAcessRule. Current identity user is null: {0}", _currentDomainAccount));
                }
            }
            catch (Exception ex2)
            {
                // continue - if this fails, we need to keep going 
                logger.LogMessage("Could not set pipe access rule 7: " + ex2.Message);
            }

            return newPipeSecurity;
        }

        private static async Task HandleRequestAsync(string pipeName, ProcessMessage processMessageCallBack, IMessageLogger logger, bool verboseLog)
        {
            NamedPipeServerStream server = null;

            try
            {
                // This rule is added because Virtural Radar Server runs in a different user account than a normal (non-priviledged user) and so
                // if we add only a rude with an actual name (1st option below), that's not enough and it won't be able to access the pipe. That's
                // because Windows Builtin groups, e.g. "weird" accounts like Virtual Radar Server DEFAULT ones, are different than regular user
                // accounts such as yours and mine
                // That's why we need to add this rule (adding the WellKnownSidType.BuiltinUsersSid rule)
                /// https://stackoverflow.com/questions/29216233/disable-inherit-on-access-sides-of-a-named-pipe-b-c-sharp
                // Off Windows a named pipe takes no access rules (Mono refuses any PipeSecurity there).
                PipeSecurity ps = Environment.OSVersion.Platform == PlatformID.Win32NT ? SetPipeAccessRules(logger, verboseLog) : null;

                if (verboseLog)
                {
                    logger.LogMessage("Attempting to initiate pipe listener...");
                }

                // Both buffer sizes are only 4 bytes, so every message passes through the pipe as
                // stream data and is read in pieces.
                server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 4, 4, ps);

                if (verboseLog)
                {
                    logger.LogMessage("Waiting for a client...");
                }

                // The next listener is started as soon as a client connects, so each pipe instance
                // serves exactly one request and a fresh instance is always waiting.
                // MaxAllowedServerInstances lets these overlap.
                await server.WaitForConnectionAsync().ContinueWith(async t =>
                {
                    await HandleRequestAsync(pipeName, processMessageCallBack, logger, verboseLog).ConfigureAwait(false);
                }).ConfigureAwait(false); // This needs to be here in order to be able to run a pipe listener in the same process as a menu bar container, basically server 2 server communication on the same machine

                if (server.IsConnected)
                {
                    // Read the request from the client. Once the client has written to the pipe its security token will be available.
                    byte[] request = new byte[4];
                    // A single read can return fewer than 4 bytes, in which case the length below
                    // is built from partly filled bytes; the client is expected to send the 4-byte
                    // prefix in one write.
                    await server.ReadAsync(request, 0, request.Length).ConfigureAwait(false);  // need to wait first 4 bytes first
                    // The length prefix is in the machine's byte order, little-endian on Windows,
                    // and it matches how the response length is written below.
                    int len = BitConverter.ToInt32(request, 0);
                    // A negative length would make Math.Min give a negative array size, so it is
                    // rejected here; the outer catch logs it and the connection is dropped.
                    if (len < 0)
                    {
                        throw new InvalidOperationException("Invalid message length: " + len);
                    }
                    // read the message in chunks, so that memory grows only with the data actually received
                    using (var received = new MemoryStream())
                    {
                        // The chunk is capped at 4096 bytes, so a large length such as 1,000,000
                        // does not allocate that much up front. A zero length gives an empty chunk
                        // and skips the loop, leaving an empty message.
                        byte[] chunk = new byte[Math.Min(len, 4096)];
                        while (received.Length < len)
                        {
                            int toRead = (int)Math.Min(chunk.Length, len - received.Length);
                            int read = await server.ReadAsync(chunk, 0, toRead).ConfigureAwait(false);
                            // When the client closes early the loop stops, and whatever arrived so
                            // far is decoded as the message, shorter than the stated length.
                            if (read == 0)
                            {
                                break;
                            }
                            received.Write(chunk, 0, read);
                        }
                        request = received.ToArray();
                    }
                    string receivedMessage = Encoding.UTF8.GetString(request, 0, request.Length);

                    if (verboseLog)
                    {
                        logger.LogMessage("Message: " + receivedMessage);
                    }

                    // The callback runs on the pipe task thread, so request handlers may run
                    // concurrently for overlapping clients.
                    string response = processMessageCallBack(receivedMessage);

                    if (verboseLog)
                    {
                        logger.LogMessage("Response: " + response);
                    }

                    // A null response from the base HandleRequest would throw here, so derived
                    // classes need to return a string.
                    byte[] responseBuffer = Encoding.UTF8.GetBytes(response);
                    // The reply is framed like the request, as a 4-byte length followed by the
                    // UTF-8 bytes, so the client can read exactly that many bytes.
                    await server.WriteAsync(System.BitConverter.GetBytes(responseBuffer.Length), 0, 4).ConfigureAwait(false);
                    await server.FlushAsync().ConfigureAwait(false);
                    await server.WriteAsync(responseBuffer, 0, responseBuffer.Length).ConfigureAwait(false);
                    await server.FlushAsync().ConfigureAwait(false);
                    // Waiting for the drain before Disconnect keeps the client from losing unread
                    // reply bytes. Off Windows the pipe is a socket that has already handed them over,
                    // and Mono refuses the wait there.
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        server.WaitForPipeDrain();
                    }
                    server.Disconnect();

                    if (verboseLog)
                    {
                        logger.LogMessage("Pipe Disconnected.");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogMessage(ex.Message + " " + ex.StackTrace);
            }
            finally
            {
                // The stream is disposed on every path, including read errors, so one bad client
                // never holds a pipe instance.
                server?.Dispose();
            }
        }

        // dispose derived classes first if any
        public virtual void Dispose()
        {
        }

    }
}
