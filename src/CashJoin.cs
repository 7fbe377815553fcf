/*
 * Withdraws from the invitation-coin balance (邀请币) in integer tiers. Start batches two queries
 * into one game_mixPost request: datas[0] is the recent withdrawal count and datas[1] is the user
 * row. They fill m_navBar for SubmitCash, which runs fewer checks than Cash, before a confirmed
 * DoCash posts a temp_cashjoin record with id 1 and reloads the canvas.
 */
using LitJson;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class CashJoin : MonoBehaviour {
  [Serializable]
  public struct ButtonsStr {
    public Button target;
    public GameObject flag;
  }
  [Serializable]
  public struct NavBarStr {
    public GridLayoutGroup navGuid;
    public ButtonsStr[] buttons;
    [HideInInspector]
    public int cashCount;
    [HideInInspector]
    public bool isVip;
    [HideInInspector]
    public float width;
    [HideInInspector]
    public int flag;
    [HideInInspector]
    public bool isWechat;
    [HideInInspector]
    public float remain;
  }
  public NavBarStr m_navBar;
  public Button m_look;
  public Button m_submit;
  public Text m_title;
  public Text m_detail;
  /// <summary>
  /// With flag at -1, GetMoney returns 0, so submitting before a tier is chosen alerts instead of
  /// posting.
  /// </summary>
  private void Awake() {
    m_navBar.width = 0f;
    m_navBar.flag = -1;
    m_navBar.remain = 0;
    m_navBar.cashCount = 0;
  }
  private void Start() {
    JsonData _jsonData = new JsonData() {
      ["serverDatas"] = new JsonData() {
        GetCashJoinCase1JsonData(true),
        GetMineJsonData(true)
      }
    };
    MainInit.LockLoading();
    StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), MainInit.BuildPostData(_jsonData), delegate (UnityEngine.Networking.UnityWebRequest __request) {
      MainInit.UnlockLoading();
      DecodeJson _json = MainInit.GetVisibleJson(__request.downloadHandler.text);
      if (_json != null) {
        DecodeJson _datas = _json.get<DecodeJson>("datas");
        // Reads by position, so these indexes must match the order of serverDatas above.
        AnalysisCashJoinCase(_datas.get<DecodeJson>(0));
        AnalysisMineData(_datas.get<DecodeJson>(1));
      }
    }));
    for (int _i = 0; _i < m_navBar.buttons.Length; ++_i) {
      int _index = _i;
      m_navBar.buttons[_index].target.onClick.AddListener(() => {
        // Only one tier marker is shown at a time. The previous one is hidden unless nothing was
        // selected yet.
        if (m_navBar.flag != -1) {
          m_navBar.buttons[m_navBar.flag].flag.SetActive(false);
        }
        m_navBar.buttons[_index].flag.SetActive(true);
        m_navBar.flag = _index;
      });
    }
    m_look.onClick.AddListener(() => {
      MainInit.PushCanvas("CashJoinLook", "提现记录");
    });
    m_submit.onClick.AddListener(SubmitCash);
  }
  private void Update() {
    // Relays out the grid only when the screen width changes. The initial width of 0 forces a
    // first pass. For example, a rect 760 wide with 4 columns gives (760-240)/4 = 130.
    if (m_navBar.width != Screen.width) {
      float _cellWidth = (m_navBar.navGuid.GetComponent<RectTransform>().rect.width - 240) / m_navBar.navGuid.constraintCount;
      m_navBar.width = Screen.width;
      m_navBar.navGuid.cellSize = new Vector2(_cellWidth, m_navBar.navGuid.cellSize.y);
    }
  }
  private void DoCash(int __money) {
    JsonData _jsonData = GetCashJoinAddJsonData(__money);
    MainInit.LockLoading();
    StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteAdd"), MainInit.BuildPostData(_jsonData), delegate (UnityEngine.Networking.UnityWebRequest __request) {
      MainInit.UnlockLoading();
      DecodeJson _json = MainInit.GetVisibleJson(__request.downloadHandler.text);
      if (_json != null) {
        MainInit.Alert("提交完成，请等待审核");
        MainInit.ReloadCanvas();
      }
    }));
  }
  /// <summary>
  /// Checks run in order, and the first failure alerts and returns: recent withdrawal, no tier
  /// chosen, balance, then account type.
  /// </summary>
  private void SubmitCash() {
    if (!MainInit.IsLoading()) {
      int _money = GetMoney(m_navBar.flag);
      if (m_navBar.cashCount > 0) {
        MainInit.Alert("48小时内最多提现1次");
        return;
      }
      if (_money == 0) {
        MainInit.Alert("请选择提现金额");
        return;
      }
      // Example: a remain of 20 with tier 1 (30) gives -10, so the withdrawal is blocked.
      if (m_navBar.remain - _money < 0) {
        MainInit.Alert("您的邀请币不足");
        return;
      }
      if (m_navBar.isWechat == false) {
        MainInit.Alert("使用非微信账户无法提现");
        return;
      }
      // The confirm callback posts the amount read at tap time, not a later selection.
      MainInit.MessageShow("是否确定提现" + _money + "元？", delegate {
        DoCash(_money);
        MainInit.MessageHide();
      });
    }
  }
  private void SetTitle(float __remain) {
    m_navBar.remain = __remain;
    // Shows the balance with two decimals and culture-dependent grouping, wrapped in rich-text
    // size and colour tags.
    m_title.text = "您的邀请币：<size=70><color=#FF0000FF>" + string.Format("{0:N2}", __remain) + "</color></size>";
  }
  private void AnalysisCashJoinCase(DecodeJson __data) {
    DecodeJson _list = __data.get<DecodeJson>("list");
    // Any count above 0 means a withdrawal was made in the last 172800 seconds, which blocks
    // submission.
    m_navBar.cashCount = _list.get<int>("count_id");
  }
  private void AnalysisMineData(DecodeJson __data) {
    DecodeJson _list = __data.get<DecodeJson>("list");
    // If no user row came back, remain stays 0 and isWechat stays false, so every tier fails the
    // balance check.
    if (_list.getCount() > 0) {
      DecodeJson _guid = _list.get<DecodeJson>(0);
      DecodeJson _config = _guid.get<DecodeJson>("_g");
      m_navBar.isVip = _guid.get<string>("is_vip") == "Y";
      m_navBar.isWechat = _config.get<string>("type").Contains("weixin");
      // money_join is parsed with the invariant culture so the decimal point is read the same on
      // every device.
      SetTitle(float.Parse(_guid.get<string>("money_join"), CultureInfo.InvariantCulture));
    }
  }
  private JsonData GetMineJsonData(bool __mix = false) {
    JsonData _jsonData = new JsonData();
    _jsonData["page"] = 0;
    _jsonData["count"] = 1;
    _jsonData["admin"] = true;
    _jsonData["where"] = new JsonData();
    _jsonData["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
    if (__mix) {
      return new JsonData {
        ["server"] = "game_userListGet",
        ["data"] = _jsonData
      };
    } else {
      return _jsonData;
    }
  }
  /// <summary>
  /// Every tier posts the same record id 1. Only cost changes between tiers.
  /// </summary>
  private JsonData GetCashJoinAddJsonData(int __cost, bool __mix = false) {
    JsonData _jsonData = new JsonData();
    _jsonData["dbName"] = "temp_cashjoin";
    _jsonData["id"] = 1;
    _jsonData["dat"] = new JsonData();
    _jsonData["dat"]["paytype"] = "A";
    _jsonData["dat"]["cost"] = __cost;
    if (__mix) {
      return new JsonData {
        ["server"] = "game_masterShopNoteAdd",
        ["data"] = _jsonData
      };
    } else {
      return _jsonData;
    }
  }
  private JsonData GetCashJoinCase1JsonData(bool __mix = false) {
    DateTime _utc = new DateTime(1970, 1, 1, 8, 0, 0);
    // The cutoff is the seconds since 1970-01-01 08:00 minus 172800, so create_time must fall
    // within the last two days.
    int _524 = Convert.ToInt32((DateTime.Now - _utc).TotalSeconds) - 172800;
    JsonData _jsonData = new JsonData();
    _jsonData["dbName"] = "temp_cashjoin";
    _jsonData["wheres"] = new JsonData();
    JsonData _json = new JsonData();
    _json["note"] = new JsonData();
    _json["note"]["n"] = "?";
    _json["note"]["w"] = new JsonData();
    _json["note"]["w"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
    _json["note"]["w"]["o_state"] = MainInit.BuildWhere(3, "[\"A\", \"B\"]");
    _json["note"]["w"]["temp_cashjoin_id"] = MainInit.BuildWhere(1, "1");
    _json["note"]["w"]["create_time"] = MainInit.BuildWhere(5, ">" + _524);
    _jsonData["wheres"].Add(_json);
    _jsonData["caladdine"] = new JsonData();
    _jsonData["caladdine"]["id"] = "count_id";
    if (__mix) {
      return new JsonData {
        ["server"] = "game_masterShopNoteFastGet",
        ["data"] = _jsonData
      };
    } else {
      return _jsonData;
    }
  }
  /// <summary>
  /// Integer tier amounts. The default of 0 covers flag -1 and any index past the last tier.
  /// </summary>
  private int GetMoney(int __index) {
    switch (__index) {
    case 0:
      return 15;
    case 1:
      return 30;
    case 2:
      return 50;
    case 3:
      return 100;
    default:
      return 0;
    }
  }
}
