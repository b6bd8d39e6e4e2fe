// The start: does the engine's part. Builds the two scenes the way the editor would have wired them,
// runs frames and shows the screen as text; stdin: show | set N TEXT | click N METHOD.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public static class Scenes
{
    /// <summary>
    /// Every object made here becomes part of the current scene, because the GameObject constructor
    /// adds it to Engine.objects. A null parent leaves it a root, and active false hides it and, in
    /// Show, everything under it.
    /// </summary>
    static GameObject Obj(string name, GameObject parent = null, bool active = true){
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent?.transform);
        go.SetActive(active);
        return go;
    }
    static TextMeshProUGUI Text(string name, GameObject parent, string text, bool active = true){
        // The label and the text component share one object, so Show prints the text on that
        // object's own line.
        TextMeshProUGUI t = Obj(name, parent, active).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }
    static TMP_InputField Input(string name, GameObject parent){
        return Obj(name, parent).AddComponent<TMP_InputField>();
    }
    // A button is named after the method it calls on its script.
    static Button Btn(string method, GameObject parent, string label){
        return Text(method, parent, label).gameObject.AddComponent<Button>();
    }
    /// <summary>
    /// GetComponent succeeds on every object made here, since each one gets a RectTransform when it
    /// is built.
    /// </summary>
    static void Size(GameObject go, float width, float height){
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    }

    // Scene 0: the sign-in and sign-up forms.
    public static void Scene0(){
        // Each scene gets a Client. Its Start opens the connection only while Client.client is
        // still null, so the second scene reuses the first one's socket.
        Obj("Client").AddComponent<Client>();
        GameObject signinForm = Obj("登录"), signupForm = Obj("注册", null, false);
        Signin signin = signinForm.AddComponent<Signin>();
        signin.account = Input("账号", signinForm);
        signin.password = Input("密码", signinForm);
        signin.remember = Obj("记住密码", signinForm).AddComponent<Toggle>();
        Btn("OnSigninPress", signinForm, "登录");
        Btn("OnSignupClick", signinForm, "注册账号");
        // The alert text starts active here; Signin.Start hides it on the first frame.
        signin.alert = Text("alert", signinForm, "账号或密码错误").gameObject;
        signin.signupForm = signupForm;

        Signup signup = signupForm.AddComponent<Signup>();
        signup.account = Input("账号", signupForm);
        signup.nickname = Input("昵称", signupForm);
        signup.password = Input("密码", signupForm);
        signup.alerta = Text("alerta", signupForm, "");
        signup.alertb = Text("alertb", signupForm, "");
        signup.alertc = Text("alertc", signupForm, "");
        signup.btn_signup = Btn("OnSignupPress", signupForm, "注册");
        // A text, not a button, named after Signup's method: click with this object's number and
        // OnBackClick reaches the Signup script on its parent form.
        signup.backSignin = Text("OnBackClick", signupForm, "返回登录");
        // Built inactive, so the taken-account notice only appears when a script turns it on.
        signup.alertform = Text("alertform", signupForm, "该账号已被注册", false).gameObject;
        signup.signinForm = signinForm;
    }

    // Scene 1: menu, search bar, friend list, chat view, request area and their prefabs.
    public static void Scene1(){
        Obj("Client").AddComponent<Client>();
        // An inactive root. The Message, chat bubble and Request templates under it are skipped by
        // show and by Engine.Frame, which only runs scripts whose objects are active in the
        // hierarchy.
        GameObject prefabs = Obj("prefabs", null, false);

        GameObject menuObj = Obj("菜单");
        Menu menu = menuObj.AddComponent<Menu>();
        menu.uname = Text("uname", menuObj, "");
        Btn("OnSearchClick", menuObj, "搜索");
        Btn("OnExitPress", menuObj, "退出");
        menu.conAlert = Text("conAlert", menuObj, "与服务器断开连接").gameObject;

        // The search bar is a separate inactive root, and the Menu holds the reference to it. The
        // result board inside it is also inactive and holds the hint text and its close button.
        GameObject searchObj = menu.searchbar = Obj("搜索栏", null, false);
        Searchbar searchbar = searchObj.AddComponent<Searchbar>();
        searchbar.inputField = Input("账号", searchObj);
        Btn("AddFriend", searchObj, "添加好友");
        Btn("OnClosePress", searchObj, "关闭");
        searchbar.resboard = Obj("resboard", searchObj, false);
        searchbar.hint = Text("hint", searchbar.resboard, "");
        Btn("ResBoardClose", searchbar.resboard, "确定");

        GameObject sideObj = Obj("侧栏");
        Siderbar siderbar = sideObj.AddComponent<Siderbar>();
        // The two tab buttons get an Image each, and show prints that color after the label.
        siderbar.switch_friend = Btn("ChangeToFri", sideObj, "好友").gameObject;
        siderbar.switch_friend.AddComponent<Image>();
        siderbar.switch_room = Btn("ChangeToRoom", sideObj, "群聊").gameObject;
        siderbar.switch_room.AddComponent<Image>();
        siderbar.friList = Obj("好友列表", sideObj);
        siderbar.friListContent = Obj("content", siderbar.friList);
        siderbar.roomList = Obj("群聊列表", sideObj, false);
        siderbar.roomListContent = Obj("content", siderbar.roomList);
        GameObject messageObj = siderbar.message = Obj("Message", prefabs);
        Message message = messageObj.AddComponent<Message>();
        message.image = messageObj.AddComponent<Image>();
        message.uname = Text("uname", messageObj, "");
        message.text = Text("text", messageObj, "");
        message.hint = Text("hint", messageObj, "新消息", false).gameObject;

        GameObject chatObj = Obj("聊天窗口");
        ChatView chatView = chatObj.AddComponent<ChatView>();
        chatView.viewPort = Obj("viewPort", chatObj);
        chatView.viewField = Obj("viewField", chatView.viewPort);
        // The port and the scrolled field start at the same 600 by 400. ChatTests sets the field
        // to 900 high and expects a localPosition.y of 500, the part that does not fit in the
        // 400-high port.
        Size(chatView.viewPort, 600, 400);
        Size(chatView.viewField, 600, 400);
        chatView.inputField = Input("输入", chatObj);
        Btn("OnSendPress", chatObj, "发送");
        Btn("OnClosePress", chatObj, "关闭");
        // Both sides of the conversation use the same bubble layout, built under the hidden
        // prefabs root.
        chatView.chatLeft = Bubble("chatLeft", prefabs);
        chatView.chatRight = Bubble("chatRight", prefabs);

        GameObject requestsObj = Obj("好友请求");
        RequestArea requestArea = requestsObj.AddComponent<RequestArea>();
        requestArea.animator = requestsObj.AddComponent<Animator>();
        requestArea.content = Obj("content", requestsObj);
        GameObject requestObj = requestArea.request = Obj("Request", prefabs);
        Request request = requestObj.AddComponent<Request>();
        request.uname = Text("uname", requestObj, "");
        request.text = Text("text", requestObj, "");
        Btn("OnAcceptPress", requestObj, "接受");
        Btn("OnRefusePress", requestObj, "拒绝");
    }

    // The prefab of one chat bubble, OneChat.
    public static GameObject Bubble(string name, GameObject parent){
        GameObject chatObj = Obj(name, parent);
        OneChat chat = chatObj.AddComponent<OneChat>();
        chat.selfRect = chatObj.GetComponent<RectTransform>();
        Size(chatObj, 600, 100);
        chat.icon = Obj("icon", chatObj).AddComponent<Image>();
        chat.uname = Text("uname", chatObj, "");
        GameObject bubble = Obj("bubble", chatObj);
        chat.bubbleRect = bubble.GetComponent<RectTransform>();
        Size(bubble, 200, 60);
        chat.contentSizeFitter = bubble.AddComponent<ContentSizeFitter>();
        chat.text = Text("text", bubble, "");
        return chatObj;
    }

    /// <summary>
    /// The objects listed by the last show, in print order; a number N in set or click means
    /// shown[N - 1]. Only show rebuilds this list, so after a scene change the numbers still refer
    /// to the old listing until show runs again.
    /// </summary>
    static List<GameObject> shown = new List<GameObject>();

    /// <summary>
    /// The scene builders are set before LoadScene(0), which only marks the scene as pending; scene
    /// 0 is built at the end of the first Frame.
    /// </summary>
    static void Main(){
        Engine.scenes = new Action[]{ Scene0, Scene1 };
        SceneManager.LoadScene(0);
        var lines = new ConcurrentQueue<string>();
        bool ended = false;
        // Console.ReadLine blocks, so it runs on a background thread and hands lines over through
        // the concurrent queue. The commands are then applied on this thread between frames, never
        // while a script runs.
        new Thread(() => {
            string line;
            while((line = Console.ReadLine()) != null) lines.Enqueue(line);
            // Set at end of input; the loop below returns once every queued line has been applied.
            ended = true;
        }){ IsBackground = true }.Start();
        while(true){
            while(lines.TryDequeue(out string line)){
                // Split into at most three parts, so TEXT keeps its spaces: "set 3 hello world"
                // gives set, 3 and "hello world". A script exception thrown through
                // MethodInfo.Invoke arrives wrapped, so its inner message is printed.
                try{ Apply(line.Split(' ', 3)); }catch(Exception e){ Console.WriteLine(e.InnerException?.Message ?? e.Message); }
            }
            if(ended && lines.IsEmpty) return;
            // One frame of 1/60 s of engine time, then about 16 ms of real time, close to 60
            // frames a second.
            Engine.Frame(1f / 60);
            Thread.Sleep(16);
        }
    }

    static void Apply(string[] words){
        if(words[0] == "show"){
            shown.Clear();
            // Walks every root in creation order, depth first.
            foreach(GameObject go in Engine.objects) if(go.transform.parent == null) Show(go, 0);
            return;
        }
        // N must name an entry of the last show: with three objects shown, 0, 4 or a missing N
        // prints the usage. A valid N with an unknown command does nothing.
        if(words.Length < 2 || !int.TryParse(words[1], out int n) || n < 1 || n > shown.Count){
            Console.WriteLine("show | set N TEXT | click N METHOD  (N: the number from the last show)");
            return;
        }
        GameObject target = shown[n - 1];
        string arg = words.Length > 2 ? words[2] : "";
        if(words[0] == "set"){
            TMP_InputField input = target.GetComponent<TMP_InputField>();
            // An input gets the text as typed. A toggle turns on only for exactly true; any other
            // text, an empty one included, turns it off.
            if(input != null) input.text = arg;
            Toggle toggle = target.GetComponent<Toggle>();
            if(toggle != null) toggle.isOn = arg == "true";
            if(input == null && toggle == null) Console.WriteLine("no input " + n);
        }else if(words[0] == "click"){
            // The method of the button's script: on the object itself or the nearest parent that has it.
            for(Transform t = target.transform; t != null; t = t.parent)
                foreach(Component c in t.gameObject.components){
                    // GetMethod with no parameter types finds a public method that takes no
                    // arguments. A match on a component that is not a MonoBehaviour, such as a
                    // Transform, is passed over and the walk goes on upward.
                    var method = c.GetType().GetMethod(arg, Type.EmptyTypes);
                    if(method != null && c is MonoBehaviour){ method.Invoke(c, null); return; }
                }
            Console.WriteLine("no method " + arg);
        }
    }

    /// <summary>
    /// Prints one line per active object and recurses into its children; an inactive object hides
    /// its whole subtree and takes no number.
    /// </summary>
    static void Show(GameObject go, int depth){
        if(!go.activeSelf) return;
        shown.Add(go);
        // The number is right-aligned in three places, then comes two spaces per level: a
        // first-level child that is 12th in the list prints as " 12   账号".
        string line = $"{shown.Count,3} {new string(' ', depth * 2)}{go.name}";
        foreach(Component c in go.components){
            if(c is TextMeshProUGUI text) line += $" \"{text.text}\"";
            if(c is TMP_InputField input) line += $" [{input.text}]";
            if(c is Button button && !button.interactable) line += " (不可点)";
            if(c is Toggle toggle) line += toggle.isOn ? " [√]" : " [ ]";
            if(c is Image image) line += " " + image.color;
        }
        Console.WriteLine(line);
        foreach(Transform child in go.transform.children) Show(child.gameObject, depth + 1);
    }
}
