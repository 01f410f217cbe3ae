using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace BelroNor.Tests
{
    // The program's window, made and run as Main does it (a window needs a display: run under Xvfb), answers
    // a client on each of its pipes: a 4-byte little-endian length, then that many bytes of UTF-8.
    public class StartTests
    {
        [Fact]
        public void Window_AnswersOnEachOfItsThreePipes()
        {
            MainForm window = null;
            var created = new ManualResetEventSlim();
            var windowThread = new Thread(() =>
            {
                window = new MainForm(false);
                created.Set();
                Application.Run(window);
            });
            windowThread.SetApartmentState(ApartmentState.STA);
            windowThread.Start();
            Assert.True(created.Wait(60000));

            try
            {
                Assert.Equal("Stand-in sound device", Ask("AudioManagerPipe", "GetAudioDevices"));
                Assert.Equal("failed", Ask("UtilsManagerPipe", "no request"));
                Assert.StartsWith("False,", Ask("SimConnectPipe", "ReceiveEvents"));
            }
            finally
            {
                window.Invoke((Action)window.Close);
                windowThread.Join(10000);
            }
        }

        // a pipe that was made but is not served takes the connection and never answers, so the wait is bounded
        static string Ask(string pipeName, string request)
        {
            Task<string> answer = Task.Run(() =>
            {
                using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
                {
                    pipe.Connect(10000);
                    byte[] message = Encoding.UTF8.GetBytes(request);
                    pipe.Write(BitConverter.GetBytes(message.Length), 0, 4);
                    pipe.Write(message, 0, message.Length);
                    int length = BitConverter.ToInt32(ReadExactly(pipe, 4), 0);
                    return Encoding.UTF8.GetString(ReadExactly(pipe, length));
                }
            });
            Assert.True(answer.Wait(15000), "no answer on " + pipeName);
            return answer.Result;
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(buffer, done, count - done);
                Assert.True(read > 0, "the pipe closed before the whole answer came");
                done += read;
            }
            return buffer;
        }
    }
}
