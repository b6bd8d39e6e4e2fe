/*
 * One pending friend or room request in the request list. Accepting a friend request removes it
 * from the stored requests, sends ACT_ADDFB with the requester id, and adds the friend to the
 * sidebar and friList; refusing only removes the stored entry and sends nothing. Either way the
 * item destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using LitJson;
public class Request : MonoBehaviour
{   
    public TextMeshProUGUI uname;
    public TextMeshProUGUI text;        // hint
    public int id;          // userId
    public bool isRoom;     // is or not room
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnAcceptPress(){
        JsonData request = Const.GetRequest();
        if(!isRoom){            
            request["fri"].Remove(id.ToString());
            
            JsonData json = new JsonData(){
                ["act"] = (int)Const.Act.ACT_ADDFB,
                ["id"] = id,
            };
            Client.WriteMessage(json.ToJson());

            Siderbar.self.AddFriendItem(id, uname.text);
            Client.userData["friList"][id.ToString()] = uname.text;

            Debug.Log(Client.userData["friList"].ToJson());
        }
        // For a room request the stored requests are saved back unchanged.
        Const.SetRequest(request);
        Destroy(gameObject);
    }
    public void OnRefusePress(){
        JsonData request = Const.GetRequest();
        if(!isRoom){
            request["fri"].Remove(id.ToString());
        }
        Const.SetRequest(request);
        Destroy(gameObject);
    }
}
