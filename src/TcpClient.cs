/*
 * Blocking TCP connection to the server with locked send and receive. Connect may be called
 * repeatedly, closing the current socket and opening a new one. Read fills exactly the requested
 * count and reports 1 when complete, 0 when the peer closed and -1 when a socket error such as the
 * receive timeout cut it short.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
public class TcpClient
{
    public Socket socket;
    private System.Object sendlock;
    private System.Object recvlock;
    private IPAddress iPAddress;
    private int port;
    
    public TcpClient(string ip, int port){
        sendlock = new UnityEngine.Object();
        recvlock = new UnityEngine.Object();
        socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        iPAddress = IPAddress.Parse(ip);
        this.port = port;
    }

    public bool Connect(){
        try{
            socket.Close();
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(iPAddress, port);
        }catch(System.Exception){
            Debug.Log("连接失败");
            return false;
        }
        // Set only after a successful connect; 3.5 seconds becomes 3500 ms, after which Receive
        // throws and Read returns -1.
        socket.ReceiveTimeout = (int)(Const.recvTimeout*1000);        // Receive函数规定时间内没有接收到 （阻塞时间）
        return true;
    }

    public bool Write(byte[] buffer, int size){
        // The lock keeps concurrent writers from interleaving their bytes.
        lock(sendlock){
            try{
                socket.Send(buffer, size, 0);
            }catch(SocketException){
                return false;
            }
        }
        return true;
    }

    public int Read(byte[] buffer, int offset, int size){
        int len, n;
        lock(recvlock){
            len = 0;
            while(len < size){
                try{
                    // Receive may return fewer bytes than asked, so each pass advances the offset
                    // by len until size bytes have arrived.
                    n = socket.Receive(buffer, offset+len, size-len, 0);
                    if(n == 0){
                        Debug.Log("连接已断开");
                        return 0;
                    }
                    len += n;
                }catch(SocketException){
                    // Bytes already read stay in buffer, but the result is -1.
                    break;
                }
                MonoBehaviour.print("total len: "+size.ToString()+" already recv len: "+len.ToString());
            }
            if(len == size){
                MonoBehaviour.print(" already recv len: "+len.ToString()+" recv complete !");
                return 1;
            }
        }
        return -1;
    }
}
