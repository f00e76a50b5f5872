// Replacement of the outside library Software.Net (not to be had): written from its callers in this project.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Software.Net
{
    public enum NetworkState { Started, Stopped }

    public delegate void ReceiveEvent(byte[] message, IPEndPoint ep);

    public delegate void NetworkServiceEvent(NetworkState state);
}

namespace Software.Net.Sockets
{
    /// <summary>
    /// UDP service: receives on its own thread and raises ReceiveEventHendler with exactly the bytes received.
    /// </summary>
    public class UdpService
    {
        private readonly UdpClient m_client;
        private volatile bool m_running;

        public event ReceiveEvent ReceiveEventHendler;
        public event NetworkServiceEvent NetworkEventHendler;

        public UdpService(IPAddress address, int port)
        {
            m_client = new UdpClient(new IPEndPoint(address, port));
        }

        /// <summary>The bound local address and port.</summary>
        public IPEndPoint LocalEndPoint
        {
            get { return (IPEndPoint)m_client.Client.LocalEndPoint; }
        }

        public void Start()
        {
            m_running = true;
            Thread l_thread = new Thread(ReceiveLoop) { IsBackground = true, Name = "UdpService" };
            l_thread.Start();
            NetworkEventHendler?.Invoke(NetworkState.Started);
        }

        public void Stop()
        {
            m_running = false;
            m_client.Close();
            NetworkEventHendler?.Invoke(NetworkState.Stopped);
        }

        public void Send(byte[] buffer, int size, IPEndPoint ep)
        {
            m_client.Send(buffer, size, ep);
        }

        private void ReceiveLoop()
        {
            while (m_running)
            {
                IPEndPoint l_ep = new IPEndPoint(IPAddress.Any, 0);
                byte[] l_data;
                try
                {
                    l_data = m_client.Receive(ref l_ep);
                }
                catch (SocketException)
                {
                    continue; // Windows reports an unreachable peer port on the next receive
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                try
                {
                    ReceiveEventHendler?.Invoke(l_data, l_ep);
                }
                catch (Exception)
                { }
            }
        }
    }
}
