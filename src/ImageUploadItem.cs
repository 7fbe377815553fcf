/*
 * Shows one picked image with a delete button that asks for confirmation, and produces JPEG bytes
 * of the image scaled to 800 pixels wide.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ImageUploadItem : MonoBehaviour
{
    public RawImage m_image;
    public Button   m_cha;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetImage(Texture __texture)
    {
        m_image.texture = __texture;
    }

    public void SetDel(Action<ImageUploadItem> __action)
    {
        // Each call adds another listener, so the callback runs once per SetDel call, receiving
        // this item after the user confirms.
        m_cha.onClick.AddListener(delegate ()
        {
            MainInit.MessageShow("是否确定删除该图片？", delegate ()
            {
                __action(this);

                MainInit.MessageHide();
            });
        });
    }

    /**
     * 
     * @return Byte[]
     * 
     */
    public byte[] GetUploadBytes()
    {
        Texture2D texture  = (Texture2D)m_image.texture;

        // The height keeps the aspect ratio using integer division, so 1000x333 becomes 800x266.
        // The displayed texture must be a Texture2D.
        texture = MainInit.ScaleTexture(texture, 800, 800 * texture.height / texture.width);

        return texture.EncodeToJPG();
    }
}
