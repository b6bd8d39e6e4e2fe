/*
 * One sidebar entry for a friend or room, holding its id, name, last-message preview and unread
 * hint; clicking it opens that conversation in the shared ChatView.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
public class Message : MonoBehaviour
{
    public GameObject hint;
    public TextMeshProUGUI uname;
    public TextMeshProUGUI text;
    public Image image;
    public int id;
    public bool isRoom;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnClick(){
        // 点击消除提示，打开聊天
        hint.SetActive(false);
        // Marks the friend whose chat was open as closed; if that friend is this entry, the gray
        // set next overrides it.
        if(ChatView.self.gameObject.activeSelf && !ChatView.self.isRoom){      // close历史窗口
            Siderbar.self.friends[ChatView.self.id].image.color = Const.messageColor;
        }
        image.color = Color.gray;       // 说明已经阅读
        OpenChatView();
    }

    public void MessageHint(){
        transform.SetAsFirstSibling();  // 置顶
        hint.SetActive(true);
    }

    private void OpenChatView(){
        // The same conversation is already loaded, so it is only shown, not rebuilt.
        if(ChatView.self.isRoom == this.isRoom && ChatView.self.id == this.id){
            if(!ChatView.self.gameObject.activeSelf){       // 如果chatview关闭，那么开启并选择当前对话框
                ChatView.self.gameObject.SetActive(true);
            }
            return;
        }
        bool flushTrigger = (ChatView.self.isRoom != this.isRoom || ChatView.self.id != this.id);
        ChatView.self.isRoom = this.isRoom;
        ChatView.self.id = this.id;
        if(flushTrigger){
            // Runs after id and isRoom are switched, because FlushAllView reads them to choose the
            // log.
            ChatView.self.FlushAllView();
        }
        ChatView.self.gameObject.SetActive(true);
    }
}
