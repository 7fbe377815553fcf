/*
 * Collects a cooperation request (contact, phone, WeChat id and intent) and posts it as a
 * temp_business record. On submit, the fields are checked in order, and the first failure shows an
 * alert and stops. After the user confirms in a message box, the record is posted. A decoded
 * response shows a completion alert, and dismissing it pops the canvas.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class Business : MonoBehaviour {
  public InputField m_linkman;
  public InputField m_phone;
  public InputField m_wechat;
  public InputField m_dowhat;
  public Button m_submit;
  private void Start() {
    m_submit.onClick.AddListener(SenderMessage);
  }
  private void Update() {
  }
  private void SenderMessage() {
    // Ignores taps while a request holds the loading lock taken by LockLoading, so only one
    // submission can be in flight.
    if (!MainInit.IsLoading()) {
      string _linkman = m_linkman.text;
      string _phone = m_phone.text;
      string _wechat = m_wechat.text;
      string _dowhat = m_dowhat.text;
      if (_linkman == "") {
        MainInit.Alert("联系人不能为空");
        return;
      }
      if (!MainInit.PhoneNumberCheck(_phone)) {
        MainInit.Alert("请填写有效手机号");
        return;
      }
      if (_wechat == "") {
        MainInit.Alert("微信号不能为空");
        return;
      }
      if (_dowhat == "") {
        MainInit.Alert("意向/目的不能为空");
        return;
      }
      // The confirm callback uses the field values read when submit was tapped. Edits made while
      // the confirmation is open are not sent.
      MainInit.MessageShow("是否确定提交合作资料？", delegate {
        JsonData _jsonData = GetBussinessAddJsonData(_linkman, _phone, _wechat, _dowhat);
        MainInit.LockLoading();
        StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteAdd"), MainInit.BuildPostData(_jsonData), delegate (UnityEngine.Networking.UnityWebRequest __request) {
          // The lock is released before the response is checked, so a response that fails to
          // decode still frees the UI. Only a non-null result shows the alert.
          MainInit.UnlockLoading();
          DecodeJson _decodeJson = MainInit.GetVisibleJson(__request.downloadHandler.text);
          if (_decodeJson != null) {
            MainInit.Alert("提交完成，请等待平台与您联系", delegate {
              MainInit.PopCanvas();
            });
          }
        }));
        MainInit.MessageHide();
      });
    }
  }
  /// <summary>
  /// With __mix the record is wrapped with its server name, the form that Cash batches through
  /// game_mixPost. Here it is called without __mix, so the bare record goes to
  /// game_masterShopNoteAdd.
  /// </summary>
  private JsonData GetBussinessAddJsonData(string __linkman, string __phone, string __wechat, string __dowhat, bool __mix = false) {
    JsonData _jsonData = new JsonData();
    _jsonData["dbName"] = "temp_business";
    _jsonData["id"] = 1;
    _jsonData["dat"] = new JsonData();
    _jsonData["dat"]["paytype"] = "A";
    _jsonData["dat"]["linkman"] = __linkman;
    _jsonData["dat"]["phone"] = __phone;
    _jsonData["dat"]["wechat"] = __wechat;
    _jsonData["dat"]["dowhat"] = __dowhat;
    if (__mix) {
      return new JsonData {
        ["server"] = "game_masterShopNoteAdd",
        ["data"] = _jsonData
      };
    } else {
      return _jsonData;
    }
  }
}
