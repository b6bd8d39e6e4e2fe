/*
 * Main menu screen that shows the user's nickname, opens the search bar, raises a connection alert
 * once the client is disconnected, and signs out back to the login scene.
 */
using UnityEngine;
using TMPro;
using LitJson;
using UnityEngine.SceneManagement;
public class Menu : MonoBehaviour
{
    public static Menu self;
    public GameObject searchbar;
    public GameObject conAlert;
    public TextMeshProUGUI uname;       // 我的昵称
    void Start()
    {
        self = this;
        conAlert.SetActive(false);
        uname.text = Client.userData["name"].ToString();
    }

    // Update is called once per frame
    void Update()
    {   
        // The alert is only ever switched on here; this class never hides it again.
        if(!Client.isConnect) conAlert.SetActive(true);
    }

    public void OnSearchClick(){
        searchbar.SetActive(true);
    }
    public void OnExitPress(){
        Client.userData.Clear();
        // Connect replaces the closed socket with a new one, so the login scene starts connected.
        Client.client.socket.Close();
        Client.client.Connect();
        SceneManager.LoadScene(0);      // 0 for login scene
    }
}
