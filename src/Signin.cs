/*
 * Script of the sign-in form. Start restores the remembered account and password from PlayerPrefs,
 * and OnSigninPress sends the sign-in request. When the answer arrives, Client.Update calls
 * SigninSuccess or SigninFailed on the instance in self. self is only set in Start, so answers
 * reach a form that has run its first frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using LitJson;
public class Signin : MonoBehaviour
{
    public static Signin self;
    public TMP_InputField account;
    public TMP_InputField password;
    public Toggle remember;         // 记住密码
    public GameObject signupForm;
    public GameObject alert;        // 账号或密码错误

    // Start is called before the first frame update
    void Start()
    {
        self = this;
        alert.SetActive(false);
        remember.isOn = PlayerPrefs.GetInt(Const.save_remember, 0) == 1;
        if(remember.isOn){
            account.text = PlayerPrefs.GetString(Const.save_account, "");
            password.text = PlayerPrefs.GetString(Const.save_password, "");
        }
    }

    public void OnSigninPress(){
        // Nothing is sent while either field is empty, and an earlier alert stays as it is.
        if(account.text == "" || password.text == "") return;
        alert.SetActive(false);
        JsonData json = new JsonData(){
            ["act"] = (int)Const.Act.ACT_SIGNIN,
            ["account"] = account.text,
            ["password"] = password.text
        };
        Client.WriteMessage(json.ToJson());
    }
    public void OnSignupClick(){
        signupForm.SetActive(true);
        gameObject.SetActive(false);
    }
    public void SigninFailed(){
        alert.SetActive(true);
    }
    /// <summary>
    /// Saves or clears the remembered account and password, then opens the main scene.
    /// </summary>
    public void SigninSuccess(){
        // Called from Client.Update. The flag and both strings are written every time, and the
        // strings are emptied when remember is off.
        PlayerPrefs.SetInt(Const.save_remember, remember.isOn ? 1 : 0);
        PlayerPrefs.SetString(Const.save_account, remember.isOn ? account.text : "");
        PlayerPrefs.SetString(Const.save_password, remember.isOn ? password.text : "");
        SceneManager.LoadScene(1);      // 1 for main scene
    }
}
