/*
 * One row of the proxy task list. The parent fills its labels through the setters, and the row's
 * button hands the id and base cost back through the submit callback. SetId also loads the row's
 * title picture.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class TaskProxySenderMainItem : MonoBehaviour
{
    public Text m_count;
    public Text m_cost;
    public Text m_money;
    public Text m_lastDay;
    public Text m_reward;
    public Button m_button;
    public RawImage m_pic;

    private float m_baseCost;
    private string m_id;
    private Action<string, float> m_submit;

    void Start()
    {
        // The listener is attached once in Start; a callback set later is still used because
        // m_submit is read at click time.
        m_button.onClick.AddListener(() =>
        {
            if (m_submit != null)
            {
                // m_baseCost is set only by SetMoney, so it stays 0 if that setter never runs.
                m_submit(m_id, m_baseCost);
            }
        });
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void SetCount(int __count)
    {
        m_count.text = "任务总数:" + __count + "个";
    }

    public void SetCost(float __cost)
    {
        // N2 gives two decimals with group separators in the current culture, e.g. 1234.5 becomes
        // 1,234.50.
        m_cost.text = "任务单价:" + string.Format("{0:N2}", __cost) + "金币";
    }

    public void SetMoney(float __money)
    {
        m_baseCost = __money;
        m_money.text = "代付任务币:" + string.Format("{0:N2}", __money);
    }

    public void SetDay(int __day)
    {
        m_lastDay.text = "预计完成天数:" + __day + "天";
    }

    public void SetReward(float __reward)
    {
        m_reward.text = "奖励金币:" + string.Format("{0:N2}", __reward);
    }

    public void SetSubmit(Action<string, float> __action)
    {
        m_submit = __action;
    }

    public void SetId(string __id)
    {
        m_id = __id;
        // The image path is built from the id, so calling SetId again starts another download for
        // the new id.
        StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebOtherFile("temp_proxytask/" + __id + "/title/c/01.jpg"), __texture =>
        {
            m_pic.texture = __texture;
        }, 3600));
    }
}
