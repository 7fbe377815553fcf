/*
 * Fills one person row. The name is shortened through MainInit.FixString with limit 8, money is
 * shown with two decimals, and the head picture is downloaded from the web data path built from
 * the guid id and set when the callback arrives.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using LitJson;

public class ChildrenItem : MonoBehaviour
{
	public Text m_name;
	public Text m_money;
	public RawImage m_head;

	void Start()
	{
        
    }

    void Update()
    {

    }

    public void SetName(string __name)
    {
        m_name.text = MainInit.FixString(__name, 8);
    }

    public void SetMoney(float __money)
    {
        m_money.text = string.Format("{0:N2}", __money);
    }

    public void SetPic(string __guidID)
    {
        StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebDataFile(__guidID + "/head.jpg"), (Texture __texture)=>{
            m_head.texture = __texture;
        }, 3600));
    }
}
