/*
 * Shows a paged, filterable list of services. One request fetches a batch of service records, and
 * a second fetches the posters' user records; the two are joined by guid_id to build one
 * ServerItem per record. Filter buttons set an index that goes into the next request, and changing
 * the filter clears the list and reloads from page zero. Overscrolling past the bottom loads the
 * next batch, throttled by a five-second pause. MainInit's loading lock makes taps and scroll
 * loads skip while a request is in flight.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ServerList
  : MonoBehaviour
{
  public ServerList.SubmitStr[] m_submits;
  public ToolsEx m_tools;
  public ServerList.ServerTopStr m_serverTop;
  public ServerList.ItemListStr m_itemList;
  public Button m_sender;
  public ScrollRect m_scrollRect;
  /// <summary>
  /// Cleared while a scroll-triggered load is cooling down, so the bottom check starts at most one
  /// load per five seconds.
  /// </summary>
  private bool m_scrollBottomEn;
  /// <summary>
  /// Index of the selected filter button, or -1 for no filter; it chooses the a_type sent with each
  /// list request.
  /// </summary>
  private int m_preLoad;

  private void Awake()
  {
    this.m_scrollBottomEn = true;
    this.m_serverTop.width = 0.0f;
    this.m_preLoad = -1;
  }

  private void Start()
  {
    this.LoadServerList();
    this.m_sender.onClick.AddListener((UnityAction) (() => MainInit.PushCanvas("ServerSender", "服务发布")));
    for (int index = 0; index < this.m_submits.Length; ++index)
    {
      // Copied per iteration so each listener keeps its own index rather than the loop's final
      // value.
      int _index = index;
      this.m_submits[index].enter.onClick.AddListener((UnityAction) (() =>
      {
        if (MainInit.IsLoading())
          return;
        // Restores the previously selected button to its unselected colours; the bounds keep -1
        // from indexing the array.
        if (this.m_preLoad > -1 && this.m_preLoad < 9)
        {
          this.m_submits[this.m_preLoad].bg.color = new Color(0.9725f, 0.9725f, 0.9725f);
          ((Graphic) this.m_submits[this.m_preLoad].text).color = new Color(0.0f, 0.0f, 0.0f);
        }
        // Tapping a new button selects it and filters by it; tapping the selected one again clears
        // the filter. Both paths clear the list and reload from page zero.
        if (this.m_preLoad != _index)
        {
          this.m_submits[_index].bg.color = MainInit.GetMainColor(1f);
          ((Graphic) this.m_submits[_index].text).color = new Color(1f, 1f, 1f);
          this.m_preLoad = _index;
          this.CleanServerList();
          this.LoadServerList();
        }
        else
        {
          this.m_preLoad = -1;
          this.CleanServerList();
          this.LoadServerList();
        }
      }));
    }
  }

  private void Update()
  {
    if ((double) this.m_serverTop.width != (double) Screen.width)
    {
      // The banner keeps its aspect: height = current width × imageRat, e.g. 750 × 0.4 = 300.
      float num = (float) ((double) this.m_serverTop.transform.rect.width * (double) this.m_serverTop.imageRat);
      this.m_serverTop.transform.sizeDelta = new Vector2(this.m_serverTop.transform.sizeDelta.x, num);
      this.m_serverTop.width = (float) Screen.width;
      this.StartCoroutine(this.Resize());
    }
    // num1 is how far the content can scroll. A load needs content taller than the viewport, the
    // throttle open, and anchoredPosition.y more than 50 past that range; e.g. content 2000 and
    // viewport 800 give 1200, so y must exceed 1250.
    float num1 = ((Rect) this.m_scrollRect.content.rect).height - ((Rect) this.m_scrollRect.viewport.rect).height;
    if ((double) num1 >= (double) this.m_scrollRect.content.anchoredPosition.y - 50.0 || (double) num1 <= 0.0 || !this.m_scrollBottomEn)
      return;
    this.StartCoroutine(this.ScrollToBottom());
  }

  private void LoadServerList()
  {
    // The body is built before locking, from the current page, kpage and filter. The lock is
    // released on every response, and a null visible result ends the chain without touching the
    // list.
    JsonData serverListJsonData = this.GetServerListJsonData();
    MainInit.LockLoading();
    this.StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopListGet"), MainInit.BuildPostData(serverListJsonData), (Action<UnityWebRequest>) (__request =>
    {
      MainInit.UnlockLoading();
      DecodeJson visibleJson = MainInit.GetVisibleJson(__request.downloadHandler.text);
      if (visibleJson == null)
        return;
      this.AnalysisServerList(visibleJson);
    })));
  }

  private void CleanServerList()
  {
    // Resets paging so the next load starts at the first page.
    this.m_itemList.page = 0;
    this.m_itemList.kpage = 0;
    // Object.Destroy is deferred until the end of the frame, so childCount stays fixed while this
    // loop runs.
    for (int index = 0; index < ((Transform) this.m_itemList.transform).childCount; ++index)
      UnityEngine.Object.Destroy((UnityEngine.Object) ((Component) ((Transform) this.m_itemList.transform).GetChild(index)).gameObject);
  }

  private void AnalysisServerList(DecodeJson __data)
  {
    DecodeJson _list = __data.get<DecodeJson>("list");
    // The guid_id values of this batch are joined into one string so a single request fetches all
    // posters.
    JsonData userListJsonData = this.GetUserListJsonData(MainInit.SingleArraySliceToString(_list, "guid_id"));
    MainInit.LockLoading();
    this.StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_userListGet"), MainInit.BuildPostData(userListJsonData), (Action<UnityWebRequest>) (__request =>
    {
      MainInit.UnlockLoading();
      DecodeJson visibleJson = MainInit.GetVisibleJson(__request.downloadHandler.text);
      if (visibleJson == null)
        return;
      // User records are keyed by guid_id; a poster missing from the reply gets the fallback name
      // below.
      Dictionary<string, DecodeJson> dictionary = MainInit.SingleArrayGroupToFat(visibleJson.get<DecodeJson>("list"), "guid_id");
      for (int index = 0; index < _list.getCount(); ++index)
      {
        DecodeJson __item = _list.get<DecodeJson>(index);
        // Each record instantiates the ServerItem prefab under the list container. SetResize hands
        // over this list's AutoHeight so the item can re-measure the whole list after sizing its
        // image grid.
        ServerItem serverItem = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("ServerItem"), (Transform) this.m_itemList.transform).GetComponent<ServerItem>();
        string id = __item.get<string>("id");
        string key = __item.get<string>("guid_id");
        // Picture file names come from _f → detail/ → dat; id and guid_id also name the remote
        // folders that SetImages and SetPic load from.
        DecodeJson decodeJson = __item.get<DecodeJson>("_f").get<DecodeJson>("detail/");
        serverItem.SetId(id);
        serverItem.SetName(dictionary.ContainsKey(key) ? dictionary[key].get<string>("name") : "未知");
        serverItem.SetTitleAndDetail(__item.get<string>("title"), __item.get<string>("detail"));
        serverItem.SetPic(key);
        serverItem.SetTimer(__item.get<string>("create_time"));
        serverItem.SetResize(new Action(this.m_tools.AutoHeight));
        serverItem.SetImages(id, decodeJson.get<DecodeJson>("dat"));
        serverItem.SetTop(__item.get<string>("is_top") == "Y");
      }
      // kpage counts records received within the current page; once it reaches loadCount, the page
      // advances and kpage resets. E.g. with loadCount 10, a batch of 4 leaves page 0 and kpage 4;
      // a further 6 makes kpage 10, so page becomes 1 and kpage 0.
      this.m_itemList.kpage += _list.getCount();
      if (this.m_itemList.kpage < this.m_itemList.loadCount)
        return;
      ++this.m_itemList.page;
      this.m_itemList.kpage = 0;
    })));
  }

  private IEnumerator Resize()
  {
    yield return new WaitForEndOfFrame();
    this.m_tools.AutoHeight();
  }

  private IEnumerator ScrollToBottom()
  {
    // Clearing the flag first stops Update from starting another coroutine during the wait. The
    // load is skipped if a request is already running, but the five-second pause still applies.
    this.m_scrollBottomEn = false;
    if (!MainInit.IsLoading())
      this.LoadServerList();
    yield return new WaitForSeconds(5f);
    this.m_scrollBottomEn = true;
  }

  private JsonData GetServerListJsonData(bool __mix = false)
  {
    JsonData serverListJsonData = new JsonData();
    // count asks for loadCount records; page and kpage carry the paging position kept by
    // AnalysisServerList.
    serverListJsonData["count"] = (JsonData) this.m_itemList.loadCount;
    serverListJsonData["force"] = (JsonData) true;
    serverListJsonData["other"] = new JsonData();
    serverListJsonData["other"]["path"] = (JsonData) "temp_server/";
    serverListJsonData["other"]["dat"] = new JsonData();
    serverListJsonData["other"]["dat"]["pic"] = new JsonData();
    serverListJsonData["other"]["dat"]["pic"].Add((object) "detail/");
    serverListJsonData["where"] = new JsonData();
    serverListJsonData["where"]["is_up"] = MainInit.BuildWhere(1, (object) "Y");
    // a_type is added only when a filter is selected; with -1 the request carries no a_type
    // condition.
    if (this.m_preLoad > -1)
      serverListJsonData["where"]["a_type"] = MainInit.BuildWhere(1, (object) this.GetATypeValue(this.m_preLoad));
    // Asks for rows with is_top Y ahead of N, then by id descending.
    serverListJsonData["order"] = (JsonData) "FIELD(is_top,\"Y\",\"N\"),id DESC";
    serverListJsonData["dbName"] = (JsonData) "temp_server";
    serverListJsonData["page"] = (JsonData) this.m_itemList.page;
    serverListJsonData["kpage"] = (JsonData) this.m_itemList.kpage;
    // With __mix the body is wrapped under data, beside the service name under server.
    if (__mix)
      serverListJsonData = new JsonData()
      {
        ["server"] = (JsonData) "game_masterShopListGet",
        ["data"] = serverListJsonData
      };
    return serverListJsonData;
  }

  private JsonData GetUserListJsonData(string __ids, bool __mix = false)
  {
    JsonData userListJsonData = new JsonData();
    userListJsonData["where"] = new JsonData();
    // Looks up all posters of a batch at once by the joined guid_id string.
    userListJsonData["where"]["guid_id"] = MainInit.BuildWhere(3, (object) __ids);
    userListJsonData["page"] = (JsonData) 0;
    if (__mix)
      userListJsonData = new JsonData()
      {
        ["server"] = (JsonData) "game_userListGet",
        ["data"] = userListJsonData
      };
    return userListJsonData;
  }

  private string GetATypeValue(int __index)
  {
    // Maps filter index 0–8 to A–I; any other index falls back to A.
    switch (__index)
    {
      case 0:
        return "A";
      case 1:
        return "B";
      case 2:
        return "C";
      case 3:
        return "D";
      case 4:
        return "E";
      case 5:
        return "F";
      case 6:
        return "G";
      case 7:
        return "H";
      case 8:
        return "I";
      default:
        return "A";
    }
  }

  /// <summary>
  /// Paging state for the list container: page and kpage are sent with each request, and loadCount
  /// is the batch size.
  /// </summary>
  [Serializable]
  public struct ItemListStr
  {
    public RectTransform transform;
    public int page;
    public int kpage;
    public int loadCount;
  }

  /// <summary>
  /// Banner whose height follows its width; width caches the last Screen.width handled by Update.
  /// </summary>
  [Serializable]
  public struct ServerTopStr
  {
    public RectTransform transform;
    public float imageRat;
    [HideInInspector]
    public float width;
  }

  /// <summary>
  /// One filter button, whose background and label are recoloured to show selection.
  /// </summary>
  [Serializable]
  public struct SubmitStr
  {
    public Image bg;
    public Text text;
    public Button enter;
  }
}
