/*
 * Shows one cash-note row. SetTitle writes the label, and SetValue writes the cost with two
 * decimals and group separators, followed by a smaller bracketed status.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using LitJson;

public class CashLookItem : MonoBehaviour
{
    public Text m_title;
    public Text m_value;

	void Start()
	{
        
    }

    void Update()
    {

    }

    public void SetValue(float __cost, string __type)
    {
        m_value.text = string.Format("{0:N2}", __cost) + "<size=40>[" + __type + "]</size>";
    }

    public void SetTitle(string __title)
    {
        m_title.text = __title;
    }
}
