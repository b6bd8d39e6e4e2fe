/*
 * Search panel for sending a friend request by account. AddFriend sends ACT_ADDFA with the typed
 * account and opens the result board with a pending hint; empty input sends nothing, and the close
 * methods only hide their objects.
 */
using UnityEngine;
using TMPro;
using LitJson;
public class Searchbar : MonoBehaviour
{
    public static Searchbar self;
    public GameObject resboard;
    public TMP_InputField inputField;
    public TextMeshProUGUI hint;
    void Start()
    {
        self = this;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnClosePress(){
        gameObject.SetActive(false);
    }
    public void ResBoardClose(){
        resboard.SetActive(false);
    }
    public void AddFriend(){
        if(inputField.text == "") return;
        JsonData json = new JsonData(){
            ["act"] = (int)Const.Act.ACT_ADDFA,
            ["account"] = inputField.text,
        };
        Client.WriteMessage(json.ToJson());
        resboard.SetActive(true);
        hint.text = "请求发送中 ..";
    }
    public void AddRoom(){

    }
}
