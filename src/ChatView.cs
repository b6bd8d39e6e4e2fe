/*
 * Shows one friend or room conversation as a scrolling list of chat bubbles and sends what the
 * user types. OnSendPress posts the message to the server, logs it and appends it locally, while
 * FlushAllView rebuilds the list from the stored friend log through FlushOneMessage. Every append
 * sets toBottomTrigger, and Update turns that into a delayed ViewToBottom so scrolling uses the
 * resized layout. Other scripts reach the instance through self and pick the conversation by
 * setting id and isRoom before calling FlushAllView.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LitJson;
public class ChatView : MonoBehaviour
{
    public static ChatView self;
    public GameObject chatLeft;
    public GameObject chatRight;
    public GameObject viewField;
    public GameObject viewPort;
    public TMP_InputField inputField;
    public bool isRoom;
    public int id;
    private RectTransform rectViewField;
    private RectTransform rectViewPort;
    private bool toBottomTrigger;

    // Start is called before the first frame update
    void Start()
    {
        self = this;
        toBottomTrigger = false;
        rectViewField = viewField.GetComponent<RectTransform>();
        rectViewPort = viewPort.GetComponent<RectTransform>();
        // After caching the rects the view hides itself; Message.OpenChatView turns it back on
        // when a conversation is chosen.
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if(toBottomTrigger){
            toBottomTrigger = false;
            Invoke("ViewToBottom", 0.1f);           // 等待view长度更新
        }
    }
    public void OnSendPress(){
        // Empty input sends nothing.
        if(inputField.text == "") return;
        JsonData json = new JsonData(){
            ["act"] = (int)Const.Act.ACT_CHATF,
            ["id"] = id,
            ["text"] = inputField.text,
        };
        Client.WriteMessage(json.ToJson());
        // Sender 0 marks the local user, the same value FlushOneMessage and the stored log use for
        // own messages.
        Client.LogMessage(id, 0, inputField.text, false);      // log and flush
        FlushOneMessage(inputField.text, 0);
        if(isRoom == false) Siderbar.self.friends[id].text.text = inputField.text;
        inputField.text = "";
    }

    public void FlushAllView(){
        // Destroy is deferred to the end of the frame, so the child indices stay valid while this
        // loop runs.
        for(int i=0;i<viewField.transform.childCount;i++)
            Destroy(viewField.transform.GetChild(i).gameObject);
        if(!isRoom){
            JsonData dataList = Const.GetFriendChatLogByID(id);
            for(int i=0;i<dataList.Count;i++){
                // Log entries are "sender.text", e.g. "7.hello" gives sender 7 and text "hello";
                // entries with no dot, or a dot as the first character, are skipped.
                string data= dataList[i].ToString();
                int indexOf = data.IndexOf('.');
                if(indexOf > 0){
                    int sender = int.Parse(data.Substring(0, indexOf));
                    FlushOneMessage(data.Substring(indexOf+1), sender);
                }
            }
        }
        toBottomTrigger = true;
        return;           
    }
    public void FlushOneMessage(string message, int sender){
        OneChat newchat;
        if(sender != 0){        // 如果是本人消息，统一用本人昵称
            // Messages from ids missing from friList are dropped without a bubble.
            if(!Client.userData["friList"].ContainsKey(sender.ToString()))
                return;
            newchat= Instantiate(chatLeft, viewField.transform).GetComponent<OneChat>();
            newchat.uname.text = Client.userData["friList"][sender.ToString()].ToString();
        }else{
            newchat = Instantiate(chatRight, viewField.transform).GetComponent<OneChat>();
            newchat.uname.text = Client.userData["name"].ToString();
        }
        toBottomTrigger = true;
        newchat.text.text = message;
        if(!isRoom) Siderbar.self.friends[id].text.text = message;
        return;
    }
    public void ViewToBottom(){
        // Content shorter than the viewport needs no scrolling.
        if(rectViewField.rect.height < rectViewPort.rect.height){
            return;
        }
        Vector3 pos = rectViewField.localPosition;
        // Moves the field up by its overflow, e.g. a field 800 high in a 500 viewport gives y =
        // 300.
        pos.y = rectViewField.rect.height - rectViewPort.rect.height;
        viewField.GetComponent<RectTransform>().localPosition = pos;
    }

    public void OnClosePress(){
        if(isRoom == false) Siderbar.self.friends[id].image.color = Const.messageColor;
        gameObject.SetActive(false);
    }
}
