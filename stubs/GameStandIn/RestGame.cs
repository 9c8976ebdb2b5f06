// Stand-in for the game's REST service: PUT /Scene/MapLiveEdit prints the body;
// GET /Scene/OutgoingChanges answers with the XML file the stand-in was started with.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace GameStandIn
{
    class RestGame
    {
        private readonly string m_OutgoingChanges;

        public RestGame(string outgoingChanges)
        {
            m_OutgoingChanges = outgoingChanges;
        }

        public void Run(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", port));
            try
            {
                listener.Start();
            }
            catch (HttpListenerException ex)
            {
                Console.WriteLine("REST unavailable on {0}: {1}", port, ex.Message);
                return;
            }
            Console.WriteLine("REST listening on {0}", port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                byte[] answer = new byte[0];
                if (context.Request.HttpMethod == "PUT" && path == "/Scene/MapLiveEdit")
                {
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    Console.WriteLine("PUT {0}\n{1}\nEND PUT", path, body);
                }
                else if (context.Request.HttpMethod == "GET" && path == "/Scene/OutgoingChanges" && m_OutgoingChanges != null)
                {
                    answer = File.ReadAllBytes(m_OutgoingChanges);
                    Console.WriteLine("GET {0}", path);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }
    }
}
