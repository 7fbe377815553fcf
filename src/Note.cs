/*
 * After the first frame finishes rendering, calls AutoHeight once on the assigned m_tools
 * component.
 */
using System.Collections;
using UnityEngine;

public class Note : MonoBehaviour
{
    public ToolsEx m_tools;


    void Start()
    {
        StartCoroutine(Resize());
    }
    void Update()
    {

    }

    IEnumerator Resize()
    {
        // Runs the remaining steps one frame later, not during Start itself.
        yield return new WaitForEndOfFrame();

        m_tools.AutoHeight();

    }
}
