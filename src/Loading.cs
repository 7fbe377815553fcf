/*
 * Handles the start screen: a stored login id goes straight into the game; otherwise the login
 * panel appears and the submit button starts an Android native login. The login result is polled
 * from a static Java field. A chain of requests then exchanges it for an access token, the user's
 * profile, and finally a server login that returns a three-part guid. Each request locks the
 * loading overlay and unlocks it in its callback. Each next step runs only when the response
 * decodes to a non-null object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Loading : MonoBehaviour
{
    public Button m_submit;
    public Button m_cancle;
    public Button m_note;
    public GameObject m_target;

    // Start is called before the first frame update
    void Awake()
    {

    }

    // Start is called before the first frame update
    void Start()
    {
        m_submit.onClick.AddListener(delegate ()
        {
            Login();
        });

        m_cancle.onClick.AddListener(delegate ()
        {
            Application.Quit();
        });

        m_note.onClick.AddListener(delegate ()
        {
            MainInit.PushCanvas("Note", "隐私政策与服务协议");
        });
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void BeginTask()
    {
        StartCoroutine(BeginTaskNext());
    }

    private void Login()
    {
        // On other platforms Login does nothing.
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                // The native call runs on the Android UI thread, and polling is handed back to
                // Unity's main thread, where coroutines have to be started.
                jc.GetStatic<AndroidJavaObject>("currentActivity").Call("runOnUiThread",
                    new AndroidJavaRunnable(() =>
                        {
                            using (AndroidJavaClass wxEntry = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity"))
                            {
                                wxEntry.CallStatic("WechatLogin", "duozan_login");

                                MainInit.RunOnMainThread(() => StartCoroutine(LoginWaitForResult(5)));
                            }
                        }
                    )
                );
            }
        }
    }

    private void AnalysisLoginList(DecodeJson __data)
    {
        MainInit.LockLoading(true);

        StartCoroutine(HttpLoad.DynGet(MainInit.GetUserInfoUrl(__data.get<string>("access_token"), __data.get<string>("openid")), delegate(UnityWebRequest __request)
        {
            MainInit.UnlockLoading(false);

            DecodeJson temp = MainInit.GetVisibleJson(__request.downloadHandler.text);

            if (temp != null)
            {
                AnalysisUserInfoList(temp);
            }
        }));
    }

    private void AnalysisUserInfoList(DecodeJson __data)
    {
        // The server login is built from the profile's openid, unionid, nickname and avatar URL.
        JsonData postData = GetLoginJsonData(__data.get<string>("openid"), __data.get<string>("unionid"), __data.get<string>("nickname"), __data.get<string>("headimgurl"));

        MainInit.LockLoading(true);

        StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("admin_fastLogin"), MainInit.BuildPostData(postData), delegate(UnityWebRequest __request)
        {
            MainInit.UnlockLoading(false);

            DecodeJson temp = MainInit.GetVisibleJson(__request.downloadHandler.text);

            if (temp != null)
            {
                AnalysisGuidData(temp);
            }
        }));
    }

    private void AnalysisGuidData(DecodeJson __data)
    {
        string guid = __data.get<string>("guid");

        // The guid is kept only if splitting on '^' yields exactly three parts, which become the
        // arguments of BeginGame; any other response is ignored.
        string[] list = guid.Split('^');
        
        if (list.Length == 3)
        {
            MainInit.SaveMyGuid(guid);

            MainInit.BeginGame(list[0], list[1], list[2]);
        }
    }

    /// <summary>
    /// Polls once per second. "Wait" means no result yet, "FAIL" shows an error, and anything else
    /// is treated as the login code. Starting from 5, the counts run from 5 down to 0, so after six
    /// waits that still read "Wait", the timeout alert is shown and both the native login and the
    /// polling start over.
    /// </summary>
    IEnumerator LoginWaitForResult(int __tryCount)
    {
        yield return new WaitForSeconds(1);

        string code = "Wait";

        using (AndroidJavaClass wxEntry = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity"))
        {
            code = wxEntry.GetStatic<string>("LoginCode");

            if (__tryCount > 0 || !code.Equals("Wait"))
            {
                if (code.Equals("Wait"))
                {
                    StartCoroutine(LoginWaitForResult(__tryCount - 1));
                }
                else if(code.Equals("FAIL"))
                {
                    MainInit.Alert("登入失败");
                }
                else
                {
                    MainInit.LockLoading(true);

                    StartCoroutine(HttpLoad.DynGet(MainInit.GetAccessTokenUrl(code), delegate(UnityWebRequest __request)
                        {
                            MainInit.UnlockLoading(false);

                            DecodeJson temp = MainInit.GetVisibleJson(__request.downloadHandler.text);

                            if (temp != null)
                            {
                                AnalysisLoginList(temp);
                            }
                        }));
                }
            }
            else
            {
                MainInit.Alert("登入超时，请重新再试");

                wxEntry.CallStatic("WechatLogin", "duozan_login");

                StartCoroutine(LoginWaitForResult(5));
            }
        }
    }

    /**
     * 
     * @param __mix bool
     *              true  --连同server名称一起包装
     *              false --只返回数据
     * @return JsonData
     * 
     */
    private JsonData GetLoginJsonData(string __openid, string __unionid, string __nickname, string __headimgurl, bool __mix = false)
    {
        JsonData data = new JsonData();

        // unionid is sent as passbook and openid as passbookBack.
        data["passbook"] = __unionid;
        data["password"] = "YOUR_FAST_LOGIN_PASSWORD";
        data["pass"]     = "weixin";

        data["passbookBack"] = __openid;
        data["nickname"]     = __nickname;
        data["headimgurl"]   = __headimgurl;

        // With __mix, the data is wrapped together with the service name; the call in this class
        // uses the unwrapped form.
        if (__mix)
        {
            JsonData mixData = new JsonData();

            mixData["server"] = "admin_fastLogin";
            mixData["data"]   = data;

            return mixData;
        }
        else
        {
            return data;
        }
    }

    IEnumerator BeginTaskNext()
    {
        // Only Android starts anything; on other platforms the coroutine ends at once.
        if (Application.platform == RuntimePlatform.Android)
        {
            string guid = MainInit.ReadMyGuid();

            // A saved guid that does not split into three parts leaves the screen unchanged.
            if (guid != "")
            {
                string[] list = guid.Split('^');

                if (list.Length == 3)
                {
                    MainInit.BeginGame(list[0], list[1], list[2]);
                }
            }
            else
            {
                // With no saved guid, the login panel appears after a one-second delay.
                yield return new WaitForSeconds(1);

                m_target.SetActive(true);
            }
        }
    }
}
