/*
 * Sidebar that switches between the friend and room lists and owns the friend entries. Start
 * selects the room list and then builds one Message per friend in Client.userData["friList"];
 * Request also calls AddFriendItem when a request is accepted. The friends map, keyed by user id,
 * is how ChatView, Message and Request find an entry to change its preview or colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
public class Siderbar : MonoBehaviour
{
    public static Siderbar self;
    public GameObject switch_friend;
    public GameObject switch_room;
    public GameObject roomList;
    public GameObject friList;
    public GameObject roomListContent;
    public GameObject friListContent;
    public Dictionary<int, Message> friends;
    public Dictionary<int, Message> rooms;
    public GameObject message;
    void Start()
    {
        self = this;
        // Guarded by activeSelf, so the switch colours change only when the visible list changes.
        ChangeToRoom();
        InitList();
    }

    void InitList(){
        friends = new Dictionary<int, Message>();
        rooms = new Dictionary<int, Message>();
        IDictionary friList = null;
        // Without loaded user data both lists stay empty.
        if(Client.userData != null) 
            friList = Client.userData["friList"];
        if(friList != null){
            foreach (string key in friList.Keys) {
                AddFriendItem(int.Parse(key), friList[key].ToString());
            }
        }
    }
    // Update is called once per frame
    void Update()
    {
        
    }

    public void ChangeToFri(){
        if(friList.activeSelf) return;
        switch_friend.GetComponent<Image>().color = new Color(134f/255, 250f/255, 129f/255);
        switch_room.GetComponent<Image>().color = Color.white;
        friList.SetActive(true);
        roomList.SetActive(false);
    }

    public void ChangeToRoom(){
        if(roomList.activeSelf) return;
        switch_friend.GetComponent<Image>().color = Color.white;
        switch_room.GetComponent<Image>().color = new Color(134f/255, 250f/255, 129f/255);
        roomList.SetActive(true);
        friList.SetActive(false);
    }

    public void AddFriendItem(int id, string name){
        Message newmessage = Instantiate(message, friListContent.transform).GetComponent<Message>();
        newmessage.id = id;
        newmessage.uname.text = name;
        newmessage.isRoom = false;      // disable
        JsonData chatlog = Const.GetFriendChatLogByID(newmessage.id);
        if(chatlog.Count > 0){
            string last = chatlog[chatlog.Count-1].ToString();
            // With no dot, IndexOf returns -1 and the whole entry is shown.
            newmessage.text.text = last.Substring(last.IndexOf('.') + 1);      // "1.hahahaha" - > "hahahaha"
        }
        // A repeated id replaces the map value, leaving the earlier entry in the list but
        // unreachable through friends.
        friends[newmessage.id] = newmessage;
    }
}
