/*
 * Holds the shared protocol codes, connection settings, input rule and PlayerPrefs helpers. Chat
 * logs and pending requests are stored per account by prefixing each key with the signed-in user
 * id from Client.userData, so these helpers need a user to be loaded first.
 */
using UnityEngine;
using LitJson;
public class Const
{
    /// <summary>
    /// Members go over the wire as their ordinal ints, so inserting or reordering them changes the
    /// codes sent.
    /// </summary>
    public enum Act{
        ACT_SIGNUP,     // 注册
        ACT_SIGNIN,     // 登录
        ACT_CHATF,      // 好友消息
        ACT_ACKSIGNUP,  // 注册返回
        ACT_ACKSIGNIN,  // 登录返回
        ACT_ADDFA,      // 请求添加好友申请
        ACT_ADDFB,      // 同意添加好友申请
        ACT_REMOVEF,    // 删除好友
        ACT_ACKADDFA,   // 添加好友返回
    };
    public const string server_ipAdress = "203.0.113.10";
    public const int server_port = 8011;
    public const int HEAD_SIZE = 12;
    public const int BUFFER_SIZE = 65535;
    public const float recvTimeout = 3.5f;
    /// <summary>
    /// Anchored and repeated with *, so a whole string of letters, digits, underscore, space and
    /// the listed ASCII punctuation matches, and the empty string matches too.
    /// </summary>
    public const string regex_numLetterSymbol = @"^[`|~|!|@|#|$|%|^|&|*|(|)|_|\-|=|+|\||\\|/|,|.|?|'| "" |:|;|\{|\[|\]|\}|<|>|a-zA-Z0-9_]*$";

    //save keys
    public const string save_account = "save_account";
    public const string save_password = "save_password";
    public const string save_remember = "save_remember";
    public const string save_chatlog_fri_ = "_save_chatlog_fri_";
    public const string save_chatlog_room_ = "_save_chatlog_room_";
    public const string save_request = "_save_request";
    
    public static JsonData GetFriendChatLogByID(int id){      // 得到指定好友的记录
        // A friend with no stored log yields an empty JSON array.
        JsonData chatlog = JsonMapper.ToObject(
                PlayerPrefs.GetString((Client.userData["id"])?.ToString() + save_chatlog_fri_ + id.ToString(), "[]")
            );
        return chatlog;
    }
    public static void SetFriendChatLogByID(int id, JsonData json){     // 存储指定好友的记录
        PlayerPrefs.SetString((Client.userData["id"])?.ToString() + save_chatlog_fri_ + id.ToString(), json.ToJson());
    }
    public static JsonData GetRequest(){
        return JsonMapper.ToObject(
            PlayerPrefs.GetString(Client.userData["id"]?.ToString() + save_request, "{\"fri\":{}, \"room\":{}}")
        );
    }
    public static void SetRequest(JsonData json){
        PlayerPrefs.SetString(Client.userData["id"]?.ToString() + save_request, json.ToJson());
    }
    // color
    public static Color messageColor = new UnityEngine.Color(36f/255, 79f/255, 58f/255);
}
