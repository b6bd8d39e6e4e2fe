// Small working replacement of the chat server, which can't be had here: keeps accounts and
// friendships in memory and speaks the client's wire protocol on 127.0.0.1:8011.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;

public class ChatServer
{
    // The order of the client's Const.Act: values are sent as ints.
    enum Act { SIGNUP, SIGNIN, CHATF, ACKSIGNUP, ACKSIGNIN, ADDFA, ADDFB, REMOVEF, ACKADDFA }

    class User
    {
        public int id;
        public string account, name, password;
        public HashSet<int> friends = new HashSet<int>();
        public Socket socket;       // null while not connected
    }

    static List<User> users = new List<User>();      // id is the index + 1
    static object sync = new object();

    public static void Main(string[] args)
    {
        var listener = new TcpListener(IPAddress.Loopback, 8011);
        listener.Start();
        Console.WriteLine("chat server on 127.0.0.1:8011");
        while(true){
            Socket s = listener.AcceptSocket();
            new Thread(() => Serve(s)){ IsBackground = true }.Start();
        }
    }

    static void Serve(Socket s){
        User me = null;
        try{
            while(true){
                int size = int.Parse(Encoding.ASCII.GetString(ReadFull(s, 12)));
                JsonData m = JsonMapper.ToObject(Encoding.UTF8.GetString(ReadFull(s, size)));
                lock(sync) me = Handle(s, me, m);
            }
        }catch(Exception){}
        lock(sync) if(me != null && me.socket == s) me.socket = null;
        s.Close();
    }

    static byte[] ReadFull(Socket s, int size){
        byte[] buffer = new byte[size];
        for(int len = 0; len < size; ){
            int n = s.Receive(buffer, len, size - len, 0);
            if(n == 0) throw new SocketException();
            len += n;
        }
        return buffer;
    }

    static void Send(Socket s, JsonData m){
        if(s == null) return;
        string body = m.ToJson();
        byte[] buffer = Encoding.UTF8.GetBytes(Encoding.UTF8.GetByteCount(body).ToString("D12") + body);
        try{ s.Send(buffer); }catch(Exception){}
    }

    static User ById(JsonData id){
        int i = (int)id;
        return i >= 1 && i <= users.Count ? users[i - 1] : null;
    }

    // Answers one message of the connection signed in as me (null before sign-in); returns who is signed in.
    static User Handle(Socket s, User me, JsonData m){
        switch((Act)(int)m["act"]){
            case Act.SIGNUP:
                bool free = users.Find(u => u.account == m["account"].ToString()) == null;
                if(free) users.Add(new User{ id = users.Count + 1, account = m["account"].ToString(), name = m["name"].ToString(), password = m["password"].ToString() });
                Send(s, new JsonData{ ["act"] = (int)Act.ACKSIGNUP, ["result"] = free });
                break;
            case Act.SIGNIN:
                User user = users.Find(u => u.account == m["account"].ToString() && u.password == m["password"].ToString());
                JsonData ack = new JsonData{ ["act"] = (int)Act.ACKSIGNIN, ["result"] = user != null };
                if(user != null){
                    me = user;
                    me.socket = s;
                    JsonData friList = JsonMapper.ToObject("{}");
                    foreach(int f in me.friends) friList[f.ToString()] = users[f - 1].name;
                    ack["id"] = me.id;
                    ack["name"] = me.name;
                    ack["friList"] = friList;
                }
                Send(s, ack);
                break;
            case Act.CHATF:
                if(me != null) Send(ById(m["id"])?.socket, new JsonData{ ["act"] = (int)Act.CHATF, ["id"] = me.id, ["text"] = m["text"] });
                break;
            case Act.ADDFA:
                User to = users.Find(u => u.account == m["account"].ToString());
                bool found = me != null && to != null && to != me;
                Send(s, new JsonData{ ["act"] = (int)Act.ACKADDFA, ["result"] = found });
                if(found) Send(to.socket, new JsonData{ ["act"] = (int)Act.ADDFA, ["id"] = me.id, ["name"] = me.name });
                break;
            case Act.ADDFB:
                User from = ById(m["id"]);
                if(me == null || from == null || from == me) break;
                me.friends.Add(from.id);
                from.friends.Add(me.id);
                Send(from.socket, new JsonData{ ["act"] = (int)Act.ADDFB, ["id"] = me.id, ["name"] = me.name });
                break;
        }
        return me;
    }
}
