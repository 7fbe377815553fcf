/*
 * Shows one proxy task in the manage list: icon, type name with a finished or running tag, id,
 * counts and money values, and a progress bar. BeginPross has to run before SetTitle and
 * Set9Counts, because both read the finished flag and the progress it stores. The share and delete
 * buttons are exclusive: a task that has run its full day count shows delete, otherwise share. The
 * share button gets its click handler only after the task's cover image has downloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;

public class TaskProxyManageItem : MonoBehaviour
{
    [Serializable]
    public struct PercheStr{
        public RectTransform parent;
        public RectTransform cell;
        public Text value;
    }
    [Serializable]
    public struct IdStr{
        public Text target;
        public Button btn;
        [HideInInspector]
        public string value;
    }
    [Serializable]
    public struct ButtonStr{
        public Button share;
        public Button delete;
    }

    public PercheStr m_perche;
    public IdStr m_id;
    public Text m_title;
    public Text m_cost;
    public Text m_count;
    public Text m_doing;
    public Text m_less;
    public Text m_complete;
    public Text m_verify;
    public Text m_buyMoney;
    public Text m_days;
    public Text m_reward;
    public RawImage m_pic;
    public ButtonStr m_buttons;
    private int m_allDay;
    private int m_willDay;
    private int m_doneDay;
    private float m_pross;
    private string m_oid;
    private bool m_finish;


    private void Start()
    {
    }


    private void Update()
    {
    }


    public void SetId(string __id, string __oid)
    {
        m_id.value = __id;
        m_id.target.text = "红包编号:" + __id;
        m_oid = __oid;
    }


    public void SetItemSubmit(Action<string> __open)
    {
        m_id.btn.onClick.AddListener(() => {
            __open.Invoke(m_id.value);
        });
    }


    public void SetShareSubmit(string __title, Action<Texture2D, string, string> __share)
    {

        StartCoroutine(HttpLoad.DynImage(
        MainInit.GetWebSite() + MainInit.GetWebOtherFile("temp_task/"+m_id.value+"/title/c/01.jpg"),
        (Texture __texture) =>
        {
            m_buttons.share.onClick.AddListener(() => {
                __share.Invoke((Texture2D)__texture, __title, m_id.value);
            });
        },
        3600));
    }


    public void SetDeleteSubmit(Action<string> __delete)
    {
        m_buttons.delete.onClick.AddListener(() => {
            __delete.Invoke(m_oid);
        });
    }


    /// <summary>
    /// __createTime is in whole seconds, and appending seven zeros turns it into ticks, so "100"
    /// becomes 1000000000 ticks, or 100 seconds. Example: 3 elapsed days with __allDay 10 give
    /// progress 0.3 and the text 30, and the task is unfinished, so share shows and delete hides.
    /// Progress is capped at 1.
    /// </summary>
    public void BeginPross(int __willDay, int __allDay, string __createTime)
    {
        DateTime dt1970 = new DateTime(1970,1,1,8,0,0);
        long lTime = long.Parse(__createTime + "0000000");
        TimeSpan timeSpan = new TimeSpan(lTime);
        DateTime dt = dt1970.Add(timeSpan);
        int t = Convert.ToInt32((System.DateTime.Now - dt).TotalSeconds);
        m_doneDay = t / 86400;
        m_allDay = __allDay;
        m_willDay = __willDay;
        m_pross = (float)t / ((float)__allDay * 86400f);
        m_pross = (m_pross > 1 ? 1 : m_pross);
        m_perche.value.text = Mathf.Round(m_pross * 1000f) / 10f + "%已完成";
        m_finish = (t >= m_allDay * 86400);
        m_buttons.share.gameObject.SetActive(!m_finish);
        m_buttons.delete.gameObject.SetActive(m_finish);
        StartCoroutine(SetProgress());
    }


    public void Set9Counts(float __cost, int __all, int __doing, int __complete, int __verify, bool __isUp, float __money, float __moneyReward)
    {
        m_cost.text = "　　　单价:" + string.Format("{0:N2}",__cost);
        m_count.text = "　　　总量:" + string.Format("{0:D}", __all);
        m_doing.text = "进行中:" + string.Format("{0:D}", __doing);
        m_verify.text = "待审核:" + string.Format("{0:D}", __verify);
        // The completed count is estimated from elapsed progress, minus the tasks in progress and
        // under review and, while unfinished, one more, with 0 as the floor. Example: total 100,
        // progress 0.3, 5 in progress and 2 under review give 30 - 5 - 2 - 1 = 22 done and 78
        // left.
        int ___complete = (int)((float)__all * m_pross) - __doing - __verify - (m_finish ? 0 : 1);
        ___complete = (___complete > 0 ? ___complete : 0);
        int ___less = __all - ___complete;
        m_complete.text = "　　已完成:" + string.Format("{0:D}", ___complete);
        m_less.text = "　　　剩余:" + string.Format("{0:D}", ___less);

        m_buyMoney.text = "代付任务币:" + string.Format("{0:N2}", __money);
        // Elapsed days are capped at the total day count before being shown over the planned day
        // count.
        m_days.text = "　预计完成:" + (m_doneDay>m_allDay?m_allDay:m_doneDay) + "/" + m_willDay;
        m_reward.text = "　奖励金币:" + string.Format("{0:N2}", __money + __moneyReward);
    }


    public void SetTitle(string __aType)
    {
        m_title.text = GetATypeName(__aType)+"\r\n"+(m_finish ? "[已完成]" : "[进行中]");
    }


    public void SetPic(string __aType)
    {
        m_pic.texture = Resources.Load<Texture>("HongBaoIcons/" + __aType);
    }


    private string GetATypeName(string __aType)
    {
        switch(__aType)
        {
            case "A": return "普通红包";
            case "B": return "链接红包";
            case "C": return "海报红包";
            default: return "其他红包";
        }
    }


    /// <summary>
    /// Waits for the end of the frame so the parent's rect width has its laid-out value, then sets
    /// the cell width to that width times the progress.
    /// </summary>
    private IEnumerator SetProgress()
    {
        yield return new WaitForEndOfFrame();
        float cellWidth = m_perche.parent.rect.width * m_pross;
        m_perche.cell.sizeDelta = new Vector2(cellWidth, m_perche.cell.sizeDelta.y);
    }


}
