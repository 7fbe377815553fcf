/*
 * Displays one transaction row: its title, signed amount and creation time.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;

public class LookItem : MonoBehaviour
{
    public Text m_title;
    public Text m_value;
    public Text m_timer;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetValue(float __cost, bool __isAdd)
    {
        if (__isAdd)
        {
            // N4 gives four decimals with group separators in the current culture; for example,
            // 1234.5 under an en-US culture shows "+1,234.5000". Additions are red and deductions
            // dark green.
            m_value.text  = "+" + string.Format("{0:N4}", __cost);
            m_value.color = new Color(1, 0, 0);
        }
        else
        {
            m_value.text  = "-" + string.Format("{0:N4}", __cost);
            m_value.color = new Color(0, 0.5f, 0);
        }
    }

    public void SetTitle(string __title)
    {
        m_title.text = __title;
    }

    public void SetTimer(string __createTime)
    {
        DateTime dt1970 = new DateTime(1970, 1, 1, 8, 0, 0);

        // Appending seven zeros turns seconds into 100-ns ticks, and the 08:00 base adds eight
        // hours, so "1" becomes 1970-01-01 08:00:01. Non-numeric input makes long.Parse throw.
        long fval     = long.Parse(__createTime + "0000000");
        TimeSpan f    = new TimeSpan(fval);
        DateTime date = dt1970.Add(f);

        m_timer.text  = string.Format("{0:yyyy-MM-dd HH:mm:ss}", date);
    }
}
