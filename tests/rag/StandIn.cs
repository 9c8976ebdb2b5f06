/*
 * Runs GameStandIn.dll from the test output folder as a separate dotnet process, handing it the
 * proxy port and a REST port through its environment, and collects every line it prints in a
 * locked list. The constructor returns only after both listening lines have appeared, then puts
 * the proxy port into this process's own environment as well. WaitFor polls the collected lines;
 * Kill and Dispose end the process and wait for it to exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace FrontEnd.Tests.rag
{
    /// <summary>
    /// The game stand-in, started as a process on a free proxy port, its printed lines kept.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public readonly int Port;
        /// <summary>
        /// Picked by the field initializer, before the constructor body runs.
        /// </summary>
        public readonly int RestPort = FreePort();
        private readonly Process m_Process;
        private readonly List<string> m_Lines = new List<string>();

        public StandIn(int port = 0, string outgoingChanges = "")
        {
            // A port of 0 means pick a free one.
            Port = port == 0 ? FreePort() : port;
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "GameStandIn.dll") + "\" \"" + outgoingChanges + "\"");
            info.Environment[ragClient.Client.PROXY_PORT_VARIABLE] = Port.ToString();
            info.Environment["LORVIVIO_GAME_REST_PORT"] = RestPort.ToString();
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = AppContext.BaseDirectory;
            m_Process = Process.Start(info);
            // The handler runs on a reader thread, so every access to m_Lines takes its lock; a
            // null Data marks the end of output and is skipped.
            m_Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_Lines) m_Lines.Add(e.Data); };
            m_Process.BeginOutputReadLine();
            WaitFor("RAG proxy listening");
            WaitFor("REST listening");
            Environment.SetEnvironmentVariable(ragClient.Client.PROXY_PORT_VARIABLE, Port.ToString());
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Waits for a printed line that starts with text, and returns it.
        /// </summary>
        public string WaitFor(string text)
        {
            // 200 tries of 50 ms each allow about ten seconds before the test fails. Find returns
            // the first match, so a line seen earlier satisfies later waits for the same prefix.
            for (int i = 0; i < 200; i++)
            {
                lock (m_Lines)
                {
                    string line = m_Lines.Find(l => l.StartsWith(text));
                    if (line != null)
                        return line;
                }
                Thread.Sleep(50);
            }
            lock (m_Lines)
                Assert.Fail("the stand-in did not print '" + text + "'; it printed:\n" + string.Join("\n", m_Lines));
            return null;
        }

        /// <summary>
        /// Everything printed so far.
        /// </summary>
        public string Output
        {
            get { lock (m_Lines) return string.Join("\n", m_Lines); }
        }

        public void Kill()
        {
            // WaitForExit runs in both cases, so the process has ended before Kill returns.
            if (!m_Process.HasExited)
                m_Process.Kill();
            m_Process.WaitForExit();
        }

        public void Dispose()
        {
            Kill();
        }
    }
}
