using System;

namespace Tallelio.SSHCV1 {
    /// <summary>
    /// unsynchronized handler. 
    /// You have to invoke the handler using Dispatcher of serial thread.
    /// </summary>
    internal class CallbackSSH1PacketHandler : ISSH1PacketHandler, Tallelio.SSHC.IHandlerBase {
        internal SSH1Connection _connection;

        internal CallbackSSH1PacketHandler(SSH1Connection con) {
            _connection = con;
        }

        /// <summary>
        /// Packets go back to the owning connection, while errors and closing are passed straight
        /// to that connection's EventReceiver.
        /// </summary>
        public void OnPacket(SSH1Packet packet) {
            _connection.AsyncReceivePacket(packet);
        }

        public void OnError(Exception error, string msg) {
            _connection.EventReceiver.OnError(error, msg);
        }

        public void OnClosed() {
            _connection.EventReceiver.OnConnectionClosed();
        }
    }
}
