/*
 * Sign-up form that re-validates every frame: Update computes isLeagal and UpdateUI shows one
 * alert per field and enables the button only for valid input when no send is pending.
 * OnSignupPress sends ACT_SIGNUP with account, nickname and password, then keeps the button
 * blocked for 3.5 seconds through isWaiting and EnableBtn. SignupSuccess copies the credentials
 * into the Signin form and returns to it; SignupFailed shows an alert form.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LitJson;
using System.Text.RegularExpressions;
public class Signup : MonoBehaviour
{
    public static Signup self;
    public TMP_InputField account;
    public TMP_InputField nickname;
    public TMP_InputField password;
    public TextMeshProUGUI alerta;
    public TextMeshProUGUI alertb;
    public TextMeshProUGUI alertc;
    public Button btn_signup;
    public TextMeshProUGUI backSignin;
    public GameObject signinForm;
    public GameObject alertform;
    private Regex regex;
    private bool isLeagal;
    private bool isWaiting;         // 等待3.5s限制结束

    // Start is called before the first frame update
    void Start()
    {   
        self = this;
        btn_signup.interactable = false;
        alerta.gameObject.SetActive(false);
        alertb.gameObject.SetActive(false);
        alertc.gameObject.SetActive(false);
        regex = new Regex(Const.regex_numLetterSymbol);
    }

    // Update is called once per frame
    void Update()
    {   
        isLeagal = true;
        // Rules: account 1–20 characters, password 8–20, nickname 1–15; account and password must
        // match the shared regex, the nickname is not checked. The length product is 0 whenever
        // any field is empty.
        if(account.text.Length * password.text.Length * nickname.text.Length == 0 || 
            account.text.Length > 20 || password.text.Length < 8 || password.text.Length > 20 || 
            nickname.text.Length > 15 || !regex.IsMatch(password.text) || !regex.IsMatch(account.text)
        )
            isLeagal = false;
        UpdateUI();
    }

    void UpdateUI(){
        alerta.gameObject.SetActive(false);
        alertb.gameObject.SetActive(false);
        alertc.gameObject.SetActive(false);
        // An empty account or nickname disables the button with no alert, since only length limits
        // and the regex produce messages.
        if(isLeagal == false){
            btn_signup.interactable = false;
            if(account.text.Length > 20){
                alerta.text = "账号不能超过20个字符";
                alerta.gameObject.SetActive(true);
            }else if(!regex.IsMatch(account.text)){
                alerta.text = "账号含有非法字符";
                alerta.gameObject.SetActive(true);
            }
            if(nickname.text.Length > 15){
                alertb.text = "昵称不能超过15个字符";
                alertb.gameObject.SetActive(true);
            }
            if(password.text.Length > 20){
                alertc.text = "密码不能超过20个字符";
                alertc.gameObject.SetActive(true);
                return;
            }else if(password.text.Length < 8){
                alertc.text = "密码不能小于8个字符";
                alertc.gameObject.SetActive(true);
                return;
            }else if(!regex.IsMatch(password.text)){
                alertc.text = "密码含有非法字符";
                alertc.gameObject.SetActive(true);
                return;
            }
        }else{
            // Valid input stays disabled while a send is pending.
            btn_signup.interactable = !isWaiting;
        } 
    }

    public void OnBackClick(){
        signinForm.SetActive(true);
        gameObject.SetActive(false);
    }

    public void OnSignupPress(){
        JsonData json = new JsonData(){
            ["act"] = (int)Const.Act.ACT_SIGNUP,
            ["account"] = account.text,
            ["name"] = nickname.text,
            ["password"] = password.text
        };          
        Client.WriteMessage(json.ToJson());
        btn_signup.interactable = false;
        isWaiting = true;
        Invoke("EnableBtn", 3.5f);         // 限制点击3.5s内只能请求一次
    }
    private void EnableBtn(){
        isWaiting = false;
        // Re-enables even if the form has become invalid; the next Update corrects it.
        btn_signup.interactable = true;
        return;
    }
    public void SignupFailed(){
        alertform.SetActive(true);
    }
    public void SignupSuccess(){
        Signin.self.account.text = account.text;
        Signin.self.password.text = password.text;
        OnBackClick();
    }
}
