/*
 * Sends quality settings as ASCII JSON over TCP from Server to Client. The server listens on an
 * IPv4 address of this host. Each Send accepts at most one pending connection and writes the
 * settings to every accepted client. The client connects to a given endpoint and is polled by
 * QualityManager.Update. When bytes are waiting, it reads until a read returns nothing or fails,
 * fills a new QualitySettings instance from the text and applies it through
 * QualityManager.SetQualitySettings. When nothing is waiting and the connection has dropped, it
 * reconnects.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

using UnityEngine;

namespace Rendering.QualityRemoteEditor
{
    public class Client
    {
        private IPEndPoint m_ipEndPoint;
        private TcpClient m_client;

        /// <summary>
        /// The finalizer stops the connection when the client is collected.
        /// </summary>
        ~Client()
        {
            Stop();
        }

        public bool isConnected 
        { 
            get
            {
                return m_client != null && m_client.Connected;
            }
        }

        public void Start(string ipAdress, int port)
        {
            m_ipEndPoint = new IPEndPoint(IPAddress.Parse(ipAdress), port);
            m_client = new TcpClient();
            // The 20 ms receive timeout makes a read fail soon after the data runs out, which ends
            // the read loop instead of blocking the frame.
            m_client.Client.ReceiveTimeout = 20;

            // Connect blocks until it connects or throws.
            Connect();
        }

        public void Stop()
        {
            if (m_client == null)
            {
                return;
            }

            Disconnect();
            m_client.Close();
            m_client = null;
        }

        public void RecieveUpdate()
        {
            // Only bytes already waiting trigger a read, so a poll with no data never blocks on
            // the stream.
            if (m_client.Available > 0)
            {
                var stream = m_client.GetStream();
                var buff = new byte[2048];
                var ms = new System.IO.MemoryStream();

                int read;
                do
                {
                    try
                    {
                        // A read returning 0 (peer closed) or throwing (timeout) ends the loop, so
                        // one poll gathers everything that arrived as one message.
                        read = stream.Read(buff, 0, buff.Length);
                        ms.Write(buff, 0, read);
                    }
                    catch
                    {
                        read = 0;
                    }
                } while (read > 0);

                // ASCII decoding turns bytes above 127 into '?'.
                string data = Encoding.ASCII.GetString(ms.ToArray());
                ms.Dispose();

                QualitySettings qualitySettings = ScriptableObject.CreateInstance<QualitySettings>();
                // Only fields present in the JSON are overwritten, and the rest keep the fresh
                // instance's defaults.
                JsonUtility.FromJsonOverwrite(data, qualitySettings);

                QualityManager.SetQualitySettings(qualitySettings);
            }
            else if (!isConnected)
            {
                // Retries the connection on every poll while disconnected.
                Connect();
            }
        }

        private void Connect()
        {
            m_client.Connect(m_ipEndPoint);
        }

        private void Disconnect()
        {
            // Disconnect(true) lets the socket be reused after the shutdown.
            m_client.Client.Disconnect(true);
        }
    }

    public class Server
    {
        private TcpListener m_listener;
        private List<TcpClient> m_clients;

        public string ipAddress { get; private set; }
        public bool isStarted { get; private set; }

        ~Server()
        {
            Stop();
        }

        public void Start(int port)
        {
            // A second Start while running is ignored.
            if (isStarted)
            {
                return;
            }

            IPHostEntry localEntry = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress ipAddress = null;
            // Stops at the first IPv4 address in the host's address list.
            for (int i = 0; i < localEntry.AddressList.Length; ++i)
            {
                ipAddress = localEntry.AddressList[i];
                if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    break;
                }
            }

            if (ipAddress == null)
            {
                return;
            }

            var endPoint = new IPEndPoint(ipAddress, port);
            m_listener = new TcpListener(endPoint);
            // A backlog of 1 lets only one connection wait to be accepted.
            m_listener.Start(1);

            m_clients = new List<TcpClient>();

            // Exposed so the address can be given to a client's Start.
            this.ipAddress = endPoint.Address.ToString();
            isStarted = true;
        }

        public void Send(QualitySettings qualitySettings)
        {
            // Accepts at most one new client per Send call, so a waiting client starts receiving
            // from its first Send after connecting.
            if (m_listener.Pending())
            {
                m_clients.Add(m_listener.AcceptTcpClient());
            }

            for (int i = 0; i < m_clients.Count; ++i)
            {
                var client = m_clients[i];
                NetworkStream stream = client.GetStream();
                
                string data = JsonUtility.ToJson(qualitySettings);
                byte[] packets = Encoding.ASCII.GetBytes(data);

                // There is no framing, so the client treats whatever bytes reach it in one poll as
                // one JSON document.
                stream.Write(packets, 0, packets.Length);
            }
        }

        public void Stop()
        {
            // Does nothing when not started, so the finalizer running after an explicit Stop has
            // no effect.
            if (isStarted)
            {
                for (int i = 0; i < m_clients.Count; ++i)
                {
                    m_clients[i].Close();
                }
                m_clients.Clear();
                m_clients = null;

                m_listener.Stop();
                m_listener = null;

                isStarted = false;
            }
        }
    }
}
