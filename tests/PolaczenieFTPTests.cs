/*
 * Tests PolaczenieFTP against a live FTP server. SerwerFTP starts pyftpdlib on a free loopback
 * port serving a new temporary folder, waits until it accepts connections, and on disposal kills
 * it and deletes the folder; xUnit shares one instance across the test class.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Nexo_Import_Towarow_XLS.Tests
{
    /// <summary>
    /// A real FTP server on 127.0.0.1 (Debian's python3-pyftpdlib), started for these tests and stopped after them.
    /// </summary>
    public sealed class SerwerFTP : IDisposable
    {
        public const string Uzytkownik = "eksport";
        public const string Haslo = "tajne";

        private readonly Process proces;

        public SerwerFTP()
        {
            Folder = Path.Combine(Path.GetTempPath(), "serwer_ftp_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);

            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so the server process can bind that port.
            var nasluch = new TcpListener(IPAddress.Loopback, 0);
            nasluch.Start();
            int port = ((IPEndPoint)nasluch.LocalEndpoint).Port;
            nasluch.Stop();
            Adres = "127.0.0.1:" + port;

            // -w grants write access so uploads are accepted, -d makes the temporary folder the
            // served root, and -u with -P set the single login.
            proces = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -d " + Folder + " -u " + Uzytkownik + " -P " + Haslo)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });
            // Redirected output has to be drained, otherwise the server can stall once a pipe
            // buffer fills.
            proces.BeginErrorReadLine();
            proces.BeginOutputReadLine();

            // Polls up to 100 times at 100 ms, about 10 seconds, until a TCP connect succeeds.
            for (int proba = 0; proba < 100; proba++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // A throwing constructor hands back no object to dispose, so the process and folder
            // are cleaned up here.
            Dispose();
            throw new InvalidOperationException("Serwer FTP nie wystartował.");
        }

        public string Folder { get; }
        public string Adres { get; }

        public void Dispose()
        {
            if (!proces.HasExited)
            {
                proces.Kill();
                // Waiting for exit lets the process let go of the folder before the recursive
                // delete.
                proces.WaitForExit();
            }
            Directory.Delete(Folder, true);
        }
    }

    public class PolaczenieFTPTests : IClassFixture<SerwerFTP>
    {
        private readonly SerwerFTP serwer;

        public PolaczenieFTPTests(SerwerFTP serwer)
        {
            this.serwer = serwer;
        }

        [Fact]
        public void RightLogin_Connects_AndUploadArrivesUnderRemoteName()
        {
            var ftp = new PolaczenieFTP(serwer.Adres, SerwerFTP.Uzytkownik, SerwerFTP.Haslo, false, "");
            string plik = Path.GetTempFileName();
            byte[] dane = { 0x50, 0x4B, 0x03, 0x04, 0x00, 0xFF, 0x0A, 0x0D };
            File.WriteAllBytes(plik, dane);

            Assert.True(ftp.SprawdzPolaczenie());
            ftp.WyslijPlik(plik, "20240131235959_stany.xlsx");

            // The uploaded bytes must land unchanged in the served folder under the remote name
            // given to WyslijPlik.
            Assert.Equal(dane, File.ReadAllBytes(Path.Combine(serwer.Folder, "20240131235959_stany.xlsx")));
            File.Delete(plik);
        }

        [Fact]
        public void WrongPassword_SprawdzPolaczenieIsFalse()
        {
            var ftp = new PolaczenieFTP(serwer.Adres, SerwerFTP.Uzytkownik, "zle", false, "");

            Assert.False(ftp.SprawdzPolaczenie());
        }

        [Fact]
        public void WyczyscTemp_EmptiesTheTempFolder()
        {
            var ftp = new PolaczenieFTP(serwer.Adres, SerwerFTP.Uzytkownik, SerwerFTP.Haslo, false, "");
            Directory.CreateDirectory(ftp.PobierzKatalogTemp());
            File.WriteAllText(ftp.PobierzKatalogTemp() + "stany.xml", "<PlikXml />");

            ftp.WyczyscTemp();

            Assert.Empty(Directory.GetFileSystemEntries(ftp.PobierzKatalogTemp()));
        }
    }
}
