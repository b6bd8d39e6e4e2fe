/*
 * Holds the one server connection in static fields that outlive scene loads, so both scenes share
 * it. A background thread reads length-prefixed JSON messages and queues them. Update runs on the
 * main thread: it takes the messages out and calls the current scripts through their static self
 * fields, so those scripts are only touched from the frame loop. WriteMessage sends in the same
 * framing, and LogMessage keeps each friend's chat log through Const. userData holds the last
 * sign-in answer and gains each friend added afterwards.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using UnityEngine;
using LitJson;
public class Client : MonoBehaviour
{
    public static TcpClient client;
    public static JsonData userData;
    /// <summary>
    /// Read by scripts; Receive sets it false when a read returns 0.
    /// </summary>
    public static bool isConnect;
    private static ConcurrentQueue<JsonData> messages = new ConcurrentQueue<JsonData>();

    // Start is called before the first frame update
    void Start()
    {
        // Only the first scene connects; the connection lives across scenes.
        if(client != null) return;
        // When SERVER_IP is set, it overrides the built-in address; the tests point it at
        // 127.0.0.1.
        client = new TcpClient(System.Environment.GetEnvironmentVariable("SERVER_IP") ?? Const.server_ipAdress, Const.server_port);
        isConnect = client.Connect();
        new Thread(Receive){ IsBackground = true }.Start();
    }

    // 后台接收：先收包头，再收包体，交给主线程处理
    static void Receive(){
        byte[] head = new byte[Const.HEAD_SIZE];
        byte[] body = new byte[Const.BUFFER_SIZE];
        while(true){
            try{
                // A result of 1 is taken as a complete read and 0 as a lost connection; for any
                // other value the loop just reads again.
                int ret = client.Read(head, 0, Const.HEAD_SIZE);
                if(ret == 1){
                    // The head is HEAD_SIZE ASCII digits giving the body's byte count, e.g.
                    // 000000000017 for 17 bytes.
                    int size = int.Parse(Encoding.ASCII.GetString(head));
                    ret = client.Read(body, 0, size);
                    if(ret == 1) messages.Enqueue(JsonMapper.ToObject(Encoding.UTF8.GetString(body, 0, size)));
                }
                if(ret == 0){
                    isConnect = false;
                    // The thread never exits. After a lost connection it waits a second and then
                    // reads from Client.client again, so a socket swapped in later is picked up.
                    Thread.Sleep(1000);
                }
            }catch(System.Exception e){
                // e.g. the socket closed by Menu.OnExitPress; the next Read uses the new one.
                Debug.Log(e.Message);
                Thread.Sleep(100);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // One message a frame, so a scene loaded by a reply starts before the next one is handled.
        if(!messages.TryDequeue(out JsonData msg)) return;
        // Acts not listed here are taken off the queue and dropped.
        switch((Const.Act)(int)msg["act"]){
            case Const.Act.ACT_ACKSIGNUP:
                if((bool)msg["result"]) Signup.self.SignupSuccess();
                else Signup.self.SignupFailed();
                break;
            case Const.Act.ACT_ACKSIGNIN:
                // Stored even when the sign-in fails.
                userData = msg;
                if((bool)msg["result"]) Signin.self.SigninSuccess();
                else Signin.self.SigninFailed();
                break;
            case Const.Act.ACT_CHATF:
                int id = (int)msg["id"];
                string text = msg["text"].ToString();
                LogMessage(id, id, text, false);
                // A message for the open private chat goes straight into the view. Otherwise the
                // friend's list item shows it as its last message, with the new-message hint.
                if(ChatView.self.gameObject.activeSelf && !ChatView.self.isRoom && ChatView.self.id == id){
                    ChatView.self.FlushOneMessage(text, id);
                }else{
                    Siderbar.self.friends[id].text.text = text;
                    Siderbar.self.friends[id].MessageHint();
                }
                break;
            case Const.Act.ACT_ADDFA:
                RequestArea.self.AddRequest((int)msg["id"], msg["name"].ToString(), false);
                break;
            case Const.Act.ACT_ACKADDFA:
                Searchbar.self.hint.text = (bool)msg["result"] ? "好友请求已发送" : "用户不存在";
                break;
            case Const.Act.ACT_ADDFB:
                Siderbar.self.AddFriendItem((int)msg["id"], msg["name"].ToString());
                userData["friList"][msg["id"].ToString()] = msg["name"].ToString();
                break;
        }
    }

    public static void WriteMessage(string message){
        // 包头：包体的字节数，12位十进制，不足补0
        string head = Encoding.UTF8.GetByteCount(message).ToString().PadLeft(Const.HEAD_SIZE, '0');
        byte[] buffer = Encoding.UTF8.GetBytes(head + message);
        client.Write(buffer, buffer.Length);
    }

    /// <summary>
    /// Appends "sender.text" to the friend's log, the form that ChatView and Siderbar read.
    /// </summary>
    public static void LogMessage(int id, int sender, string text, bool isRoom){
        JsonData chatlog = Const.GetFriendChatLogByID(id);
        chatlog.Add(sender.ToString() + "." + text);
        Const.SetFriendChatLogByID(id, chatlog);
    }
}
