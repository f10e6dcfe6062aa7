/*
 * Tests Notifications.Send against a minimal SMTP responder on the loopback interface. A
 * background task accepts one connection, answers each command and records every line the client
 * sends. The test checks the sender and each comma-separated recipient in the envelope commands
 * and the body line. It also checks that the Subject differs between success and error sends.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DBackup.Tests
{
    public class NotificationsTests
    {
        /// <summary>
        /// Prijme jeden email na 127.0.0.1 a vráti všetky riadky, ktoré klient poslal
        /// </summary>
        private static List<string> Receive(bool hasErrors)
        {
            // Port 0 lets the operating system pick a free port, which Send later reads back from
            // LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();

            try
            {
                // The responder must run on its own task before Send is called, because Send
                // blocks until the whole SMTP dialogue finishes.
                Task<List<string>> server = Task.Run(() =>
                {
                    List<string> lines = new List<string>();

                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        // The client waits for this 220 greeting before it sends its first
                        // command.
                        writer.WriteLine("220 localhost");
                        // While true, lines are message content and are acknowledged only at the
                        // lone "." terminator.
                        bool data = false;
                        string line;

                        while ((line = reader.ReadLine()) != null)
                        {
                            lines.Add(line);

                            if (data)
                            {
                                if (line == ".")
                                {
                                    data = false;
                                    writer.WriteLine("250 OK");
                                }
                            }
                            else if (line.StartsWith("DATA"))
                            {
                                data = true;
                                writer.WriteLine("354 Go ahead");
                            }
                            else if (line.StartsWith("QUIT"))
                            {
                                // Replying 221 and leaving the loop closes the connection and ends
                                // the task with the recorded lines.
                                writer.WriteLine("221 Bye");
                                break;
                            }
                            else
                            {
                                // Every other command, such as EHLO, MAIL FROM and RCPT TO, gets
                                // 250 so the client keeps going.
                                writer.WriteLine("250 OK");
                            }
                        }
                    }

                    return lines;
                });

                // SSL is off and no credentials are set, because Username stays null.
                new Notifications(NotificationsType.All, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, false, "dbackup@example.com", "first@example.com,second@example.com").Send("Backup finished", hasErrors);

                // Fails instead of hanging if the dialogue has not ended within 10 seconds.
                Assert.True(server.Wait(10000));
                return server.Result;
            }
            finally
            {
                // Stops the listener even when Send or the wait fails.
                listener.Stop();
            }
        }

        [Fact]
        public void SendDeliversBodyToEachRecipientWithSubjectByResult()
        {
            List<string> lines = Receive(false);

            Assert.Contains(lines, (string line) => line.StartsWith("MAIL FROM:") && line.Contains("<dbackup@example.com>"));
            Assert.Contains(lines, (string line) => line.StartsWith("RCPT TO:") && line.Contains("<first@example.com>"));
            Assert.Contains(lines, (string line) => line.StartsWith("RCPT TO:") && line.Contains("<second@example.com>"));
            Assert.Contains("Backup finished", lines);
            // Each Receive call opens its own listener, so the two subjects come from separate
            // sends with hasErrors false and true.
            Assert.NotEqual(lines.Find((string line) => line.StartsWith("Subject:")), Receive(true).Find((string line) => line.StartsWith("Subject:")));
        }
    }
}
