/*
 * Request panel that lists pending requests and animates open on hover or click. Start rebuilds
 * items from the stored "fri" map, and AddRequest creates an item, puts it first and writes it to
 * storage, so a new request both shows and persists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using TMPro;
public class RequestArea : MonoBehaviour
{
    public static RequestArea self; // singleton 
    public GameObject request;
    public GameObject content;
    public Animator animator;
    // Start is called before the first frame update
    void Start()
    {   
        self = this;
        
        // GetRequest parses a fresh object on each call, so AddRequest saving inside the loop does
        // not alter the map being enumerated.
        IDictionary reqList = Const.GetRequest()["fri"];
        foreach (string key in reqList.Keys) {
            AddRequest(int.Parse(key), reqList[key].ToString(), false);
        }
    }

    public void OnMouseEnter(){
        animator.SetBool("isMouseIn", true);
    }

    public void OnMouseExit(){
        animator.SetBool("isMouseIn", false);
    }

    public void OnClick(){
        animator.SetTrigger("click");
    }

    public void AddRequest(int id, string name, bool isRoom){
        Request newreq = Instantiate(request, content.transform).GetComponent<Request>();
        JsonData requests = Const.GetRequest();
        newreq.id = id;
        newreq.uname.text = name;
        newreq.isRoom = isRoom;
        newreq.gameObject.transform.SetAsFirstSibling();
        OnMouseEnter();     // 触发一次
        if(!isRoom){
            newreq.text.text = "交个朋友吧！";
            // A repeated id overwrites its stored name, but a second item is still created.
            requests["fri"][id.ToString()] = name;
        }
        Const.SetRequest(requests);
    }
}
