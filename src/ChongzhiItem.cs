using UnityEngine;
using UnityEngine.UI;

public class ChongzhiItem : MonoBehaviour
{
    public Text m_title;
    public Button m_button;
    string m_id;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetTitle(string __value) {
        m_title.text = __value + "元";
    }

    public void SetId(string __id) {
        m_id = __id;
    }

    /// <summary>
    /// Cost is always 0 here, so the id alone picks the amount. Each call adds one more listener.
    /// </summary>
    public void SetSubmit(System.Action<string, float> __action) {
        m_button.onClick.AddListener(delegate(){
            __action(m_id, 0);
        });
    }
}
