/*
 * Drives the project's scripts through Engine.Frame against a ChatServer started in this process,
 * the way a user would through the host. The static constructor starts the server, waits until it
 * accepts connections and sets the same scene builders as the host. Other users are Peer objects
 * that speak the wire protocol on their own sockets. Me makes a peer and signs the program in as
 * it, and Until runs frames until a server answer has been handled.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using LitJson;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Engine state and Client's fields are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ChatTests
{
    /// <summary>
    /// Counts the accounts made in this process. NewAccount joins it with the process id, e.g.
    /// u4242x3 for the third, so no two calls in a process give the same account.
    /// </summary>
    static int accounts;

    static ChatTests()
    {
        Environment.SetEnvironmentVariable("SERVER_IP", "127.0.0.1");
        // Any exception from the server thread is swallowed. The loop below then goes on until a
        // connect to the port succeeds, checking every 50 ms.
        new Thread(() => { try{ ChatServer.Main(null); }catch(Exception){} }){ IsBackground = true }.Start();
        while(!new TcpClient("127.0.0.1", Const.server_port).Connect()) Thread.Sleep(50);
        Engine.scenes = new Action[]{ Scenes.Scene0, Scenes.Scene1 };
    }

    static string NewAccount(){ return "u" + Environment.ProcessId + "x" + ++accounts; }

    static void Frames(int count){
        for(int i = 0; i < count; i++){
            // Each frame moves engine time on by 0.02 s and sleeps 10 ms so the network threads
            // can run.
            Engine.Frame(0.02f);
            Thread.Sleep(10);
        }
    }
    // Runs frames until the server's answer has been handled.
    static void Until(Func<bool> done){
        // At most 500 frames, which is 10 s of engine time and at least 5 s of real time, before
        // the assertion fails.
        for(int i = 0; i < 500 && !done(); i++) Frames(1);
        Assert.True(done());
    }
    static void Load(int scene){
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        // Two frames: LoadScene only marks the scene, the first Frame builds it at its end, and
        // the second runs Start and Update of the new scripts.
        Frames(2);
    }
    static JsonData Msg(Const.Act act, string key, JsonData value){
        return new JsonData{ ["act"] = (int)act, [key] = value };
    }

    // The other user: a connection of its own speaking the wire protocol.
    class Peer
    {
        public TcpClient tcp = new TcpClient("127.0.0.1", Const.server_port);
        public string account = NewAccount();
        public int id;
        /// <summary>
        /// Signs up with password1 and drops the sign-up answer. It then sends the same message as
        /// a sign-in and keeps the id from that answer.
        /// </summary>
        public Peer(string name){
            tcp.Connect();
            JsonData signup = Msg(Const.Act.ACT_SIGNUP, "account", account);
            signup["name"] = name;
            signup["password"] = "password1";
            Send(signup);
            Recv();
            signup["act"] = (int)Const.Act.ACT_SIGNIN;
            Send(signup);
            id = (int)Recv()["id"];
        }
        public void Send(JsonData message){
            string body = message.ToJson();
            byte[] buffer = Encoding.UTF8.GetBytes(Encoding.UTF8.GetByteCount(body).ToString("D" + Const.HEAD_SIZE) + body);
            tcp.Write(buffer, buffer.Length);
        }
        public JsonData Recv(){
            byte[] head = new byte[Const.HEAD_SIZE];
            // A Read result of 1 means the buffer was filled.
            Assert.Equal(1, tcp.Read(head, 0, head.Length));
            byte[] body = new byte[int.Parse(Encoding.ASCII.GetString(head))];
            Assert.Equal(1, tcp.Read(body, 0, body.Length));
            return JsonMapper.ToObject(Encoding.UTF8.GetString(body));
        }
    }

    static void SignIn(string account){
        Load(0);
        Signin.self.account.text = account;
        Signin.self.password.text = "password1";
        // Cleared so the wait ends only once a Menu of the newly loaded main scene has set it
        // again.
        Menu.self = null;
        Signin.self.OnSigninPress();
        Until(() => Menu.self != null);
    }
    // A new user, signed in through the program; friend, if given, is already its friend and has
    // sent the logged message.
    static Peer Me(string name, Peer friend = null, string logged = null){
        Peer me = new Peer(name);
        if(friend != null){
            // ADDFB from the friend makes the server record the friendship and send ADDFB to me;
            // Recv takes that message off me's socket.
            friend.Send(Msg(Const.Act.ACT_ADDFB, "id", me.id));
            me.Recv();
            // Seeds the chat log the program reads. The key is me's id, save_chatlog_fri_ and the
            // friend's id; the value is a JSON array with one entry friendId.text, e.g. ["5.早"].
            PlayerPrefs.SetString(me.id + Const.save_chatlog_fri_ + friend.id, "[\"" + friend.id + "." + logged + "\"]");
        }
        // Closing the peer's socket leaves the program's connection, which signs in next, as the
        // one the server sends this user's messages to.
        me.tcp.socket.Close();
        SignIn(me.account);
        return me;
    }

    [Fact]
    public void ConnectsAtStartAndAlertsWhenServerGoesAway(){
        Me("甲");
        Assert.True(Client.isConnect);
        Assert.False(Menu.self.conAlert.activeSelf);
        // A server that closes the connection at once.
        TcpClient real = Client.client;
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        Client.client = new TcpClient("127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port);
        Client.client.Connect();
        listener.AcceptSocket().Close();
        try{
            Until(() => Menu.self.conAlert.activeSelf);
        }finally{
            // Restored even if the wait fails, so later tests keep the real connection.
            Client.client = real;
            Client.isConnect = true;
        }
    }

    [Fact]
    public void SignUpFillsSigninOrAlertsWhenTaken(){
        Load(0);
        Signin.self.OnSignupClick();
        Frames(1);
        Signup signup = Signup.self;
        signup.account.text = NewAccount();
        signup.nickname.text = "小明";
        // With the password still empty, the sign-up button must be off after a frame.
        Frames(1);
        Assert.False(signup.btn_signup.interactable);
        signup.password.text = "password1";
        Frames(1);
        Assert.True(signup.btn_signup.interactable);
        signup.OnSignupPress();
        Until(() => Signin.self.gameObject.activeSelf);
        Assert.Equal(signup.account.text, Signin.self.account.text);
        Assert.Equal("password1", Signin.self.password.text);
        Signin.self.OnSignupClick();
        signup.OnSignupPress();
        // The same account a second time is already taken, so the notice appears.
        Until(() => signup.alertform.activeSelf);
        // One request in 3.5 s: the button stays off until then.
        Assert.False(signup.btn_signup.interactable);
        // 180 frames of 0.02 s are 3.6 s of engine time, just past the 3.5 s.
        Frames(180);
        Assert.True(signup.btn_signup.interactable);
    }

    /// <summary>
    /// alerts is the name and text of each visible alert, joined in order. Empty means no alert
    /// shown and the button on. "-" means no alert shown but the button off, since TrimStart turns
    /// it into an empty string.
    /// </summary>
    [Theory]
    [InlineData("abc", "昵称", "12345678", "")]
    [InlineData("abc", "", "12345678", "-")]
    [InlineData("abcdefghijklmnopqrstu", "昵称", "12345678", "alerta账号不能超过20个字符")]
    [InlineData("账号", "昵称", "12345678", "alerta账号含有非法字符")]
    [InlineData("abc", "昵称昵称昵称昵称昵称昵称昵称昵称", "12345678", "alertb昵称不能超过15个字符")]
    [InlineData("abc", "昵称", "123456789012345678901", "alertc密码不能超过20个字符")]
    [InlineData("abc", "昵称", "1234567", "alertc密码不能小于8个字符")]
    [InlineData("abc", "昵称", "密码密码密码密码", "alertc密码含有非法字符")]
    public void SignupRulesShowTheirAlerts(string account, string nickname, string password, string alerts){
        Load(0);
        Signin.self.OnSignupClick();
        Frames(1);
        Signup signup = Signup.self;
        signup.account.text = account;
        signup.nickname.text = nickname;
        signup.password.text = password;
        Frames(1);
        Assert.Equal(alerts == "", signup.btn_signup.interactable);
        var shown = new[]{ signup.alerta, signup.alertb, signup.alertc }.Where(t => t.gameObject.activeSelf);
        Assert.Equal(alerts.TrimStart('-'), string.Concat(shown.Select(t => t.name + t.text)));
    }

    [Fact]
    public void SignInLoadsMainSceneOrAlertsAndRemembers(){
        Peer me = new Peer("乙");
        Load(0);
        Signin.self.account.text = me.account;
        // The password is still empty, so nothing is sent and the alert stays hidden after 20
        // frames.
        Signin.self.OnSigninPress();
        Frames(20);
        Assert.False(Signin.self.alert.activeSelf);
        Signin.self.password.text = "wrong123";
        Signin.self.OnSigninPress();
        Until(() => Signin.self.alert.activeSelf);
        Signin.self.password.text = "password1";
        Signin.self.remember.isOn = true;
        Menu.self = null;
        Signin.self.OnSigninPress();
        Until(() => Menu.self != null);
        Assert.Equal(me.id, (int)Client.userData["id"]);
        // After the reload, Signin.Start fills in the remembered account and password from
        // PlayerPrefs.
        Load(0);
        Assert.Equal(me.account, Signin.self.account.text);
        Assert.Equal("password1", Signin.self.password.text);
    }

    [Fact]
    public void MenuShowsNameOpensSearchAndExits(){
        Peer me = Me("丙");
        Assert.Equal("丙", Menu.self.uname.text);
        Menu.self.OnSearchClick();
        Assert.True(Menu.self.searchbar.activeSelf);
        // Exit empties userData and goes back to the sign-in scene. Signing in again must work and
        // leave the disconnect alert hidden.
        Menu.self.OnExitPress();
        Frames(2);
        Assert.Equal(0, Client.userData.Count);
        Assert.Contains(Signin.self.gameObject, Engine.objects);
        SignIn(me.account);
        Frames(20);
        Assert.Equal(me.id, (int)Client.userData["id"]);
        Assert.False(Menu.self.conAlert.activeSelf);
    }

    [Fact]
    public void FriendListWithLastMessageAndTabs(){
        Peer friend = new Peer("戊");
        // The logged entry is friendId.a.b and the item shows a.b, so only the part before the
        // first dot is taken as the sender.
        Me("丁", friend, "a.b");
        Message item = Siderbar.self.friends[friend.id];
        Assert.Equal("戊", item.uname.text);
        Assert.Equal("a.b", item.text.text);
        // The room list is the one showing at first; ChangeToFri swaps the two.
        Assert.True(Siderbar.self.roomList.activeSelf);
        Siderbar.self.ChangeToFri();
        Assert.True(Siderbar.self.friList.activeSelf);
        Assert.False(Siderbar.self.roomList.activeSelf);
    }

    [Fact]
    public void AddFriendByAccountShowsTheAnswer(){
        Peer other = new Peer("己");
        Peer me = Me("庚");
        Menu.self.OnSearchClick();
        Frames(1);
        Searchbar bar = Searchbar.self;
        // An empty account sends nothing and keeps the result board closed.
        bar.AddFriend();
        Assert.False(bar.resboard.activeSelf);
        bar.inputField.text = other.account;
        bar.AddFriend();
        Until(() => bar.hint.text == "好友请求已发送");
        JsonData request = other.Recv();
        Assert.Equal(me.id, (int)request["id"]);
        Assert.Equal("庚", request["name"].ToString());
        // The server does not let a user add itself, so the user's own account is answered as not
        // found.
        bar.inputField.text = me.account;
        bar.AddFriend();
        Until(() => bar.hint.text == "用户不存在");
    }

    [Fact]
    public void RequestsAreShownKeptAcceptedAndRefused(){
        Peer me = Me("辛");
        Peer accepted = new Peer("壬"), refused = new Peer("癸");
        Transform content = RequestArea.self.content.transform;
        accepted.Send(Msg(Const.Act.ACT_ADDFA, "account", me.account));
        Until(() => content.childCount == 1);
        refused.Send(Msg(Const.Act.ACT_ADDFA, "account", me.account));
        Until(() => content.childCount == 2);
        // The later request is shown first, at child 0.
        Assert.Equal("癸", content.GetChild(0).GetComponent<Request>().uname.text);
        // Reloading the scene must bring both requests back from storage.
        Load(1);
        Request[] requests = RequestArea.self.content.transform.children.Select(t => t.GetComponent<Request>()).ToArray();
        Assert.Equal(2, requests.Length);
        requests.Single(r => r.id == accepted.id).OnAcceptPress();
        requests.Single(r => r.id == refused.id).OnRefusePress();
        Frames(1);
        Assert.Equal(0, RequestArea.self.content.transform.childCount);
        Assert.Equal(0, Const.GetRequest()["fri"].Count);
        Assert.Equal("壬", Siderbar.self.friends[accepted.id].uname.text);
        // The first message to accepted is the answer to its own request; the second is the friend
        // notice.
        accepted.Recv();
        JsonData answer = accepted.Recv();
        Assert.Equal((int)Const.Act.ACT_ADDFB, (int)answer["act"]);
        Assert.Equal(me.id, (int)answer["id"]);
    }

    [Fact]
    public void ChatOpensSendsReceivesClosesAndScrolls(){
        Peer friend = new Peer("丑");
        Peer me = Me("子", friend, "早");
        Message item = Siderbar.self.friends[friend.id];
        ChatView view = ChatView.self;
        Transform field = view.viewField.transform;
        item.OnClick();
        Assert.True(view.gameObject.activeSelf);
        Assert.Equal("早", field.GetChild(0).GetComponent<OneChat>().text.text);
        // Empty input sends nothing: the view still holds only the seeded message.
        view.OnSendPress();
        Assert.Equal(1, field.childCount);
        view.inputField.text = "你好";
        view.OnSendPress();
        JsonData sent = friend.Recv();
        Assert.Equal(me.id, (int)sent["id"]);
        Assert.Equal("你好", sent["text"].ToString());
        // Own messages are logged with sender 0, after the seeded entry at index 0.
        Assert.Equal("0.你好", Const.GetFriendChatLogByID(friend.id)[1].ToString());
        Assert.Equal("你好", item.text.text);
        // A 900-high field in the 400-high port must end up scrolled by the difference, 500.
        view.viewField.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 900);
        JsonData chat = Msg(Const.Act.ACT_CHATF, "id", me.id);
        chat["text"] = "在吗";
        friend.Send(chat);
        Until(() => field.childCount == 3);
        Assert.Equal("丑", field.GetChild(2).GetComponent<OneChat>().uname.text);
        Frames(10);
        Assert.Equal(500, view.viewField.transform.localPosition.y);
        view.OnClosePress();
        chat["text"] = "再见";
        friend.Send(chat);
        Until(() => item.hint.activeSelf);
        Assert.Equal("再见", item.text.text);
        // Index 3 comes after the seed, 你好 and 在吗; a received message is logged with the friend's
        // id as sender.
        Assert.Equal(friend.id + ".再见", Const.GetFriendChatLogByID(friend.id)[3].ToString());
    }

    [Fact]
    public void BubbleStretchesOnlyWhenContentIsNarrow(){
        GameObject content = new GameObject("content");
        // A bubble alone under a root content object, outside any scene; the frames below run its
        // Start and Update.
        OneChat chat = Scenes.Bubble("chat", content).GetComponent<OneChat>();
        chat.bubbleRect.sizeDelta = new Vector2(200, 80);
        // In a 250-wide parent, the bubble must stop fitting its text and take a width of 150, and
        // its root grows to 120 high.
        content.GetComponent<RectTransform>().sizeDelta = new Vector2(250, 100);
        Frames(2);
        Assert.Equal(ContentSizeFitter.FitMode.Unconstrained, chat.contentSizeFitter.horizontalFit);
        Assert.Equal(150, chat.bubbleRect.sizeDelta.x);
        Assert.Equal(120, chat.selfRect.sizeDelta.y);
        // A 600-wide parent switches the fitter back to preferred size.
        content.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 100);
        Frames(1);
        Assert.Equal(ContentSizeFitter.FitMode.PreferredSize, chat.contentSizeFitter.horizontalFit);
    }

    [Fact]
    public void ValidatorsTakeDigitsOnly(){
        var phone = new TMP_PhoneNumberValidator();
        string text = "";
        int pos = 0;
        // The letter is dropped and the ten digits come out in phone format; pos ends at the text
        // length, 14.
        foreach(char ch in "12a34567890") phone.Validate(ref text, ref pos, ch);
        Assert.Equal("(123) 456-7890", text);
        Assert.Equal(14, pos);
        // After the separator was deleted, it comes back before the digit.
        text = "(123";
        phone.Validate(ref text, ref pos, '4');
        Assert.Equal("(123) 4", text);
        text = "(123) 456";
        phone.Validate(ref text, ref pos, '7');
        Assert.Equal("(123) 456-7", text);

        var digit = new TMP_DigitValidator();
        text = "12";
        // A non-digit returns 0 and leaves the text as it was; a digit is appended and returned.
        Assert.Equal((char)0, digit.Validate(ref text, ref pos, 'a'));
        Assert.Equal('3', digit.Validate(ref text, ref pos, '3'));
        Assert.Equal("123", text);
    }
}
