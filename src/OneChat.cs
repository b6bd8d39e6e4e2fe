/*
 * Keeps one chat bubble within the width of its parent list, checked every frame. While the
 * content area is wider than the bubble plus 100 units, the ContentSizeFitter sizes the bubble to
 * its text; otherwise fitting is turned off, the bubble is set to content width minus 100, and the
 * row height to bubble height plus 40.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
public class OneChat : MonoBehaviour
{
    public ContentSizeFitter contentSizeFitter;
    public RectTransform contentRect;
    public RectTransform bubbleRect;
    public RectTransform selfRect;
    public TextMeshProUGUI uname;
    public TextMeshProUGUI text;
    public Image icon;
    // Start is called before the first frame update
    void Start()
    {
        contentRect = transform.parent.GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        if(contentRect.rect.width > bubbleRect.rect.width + 100){
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        }else{
            // 如果内容区域小于聊天气泡长，那么直接让气泡往外伸够长度，然后再Fit长度
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            // Example: content 600 and bubble 550 fails 600 > 650, so the bubble becomes 500 wide.
            bubbleRect.sizeDelta = new Vector2(contentRect.rect.width - 100, bubbleRect.sizeDelta.y);
            selfRect.sizeDelta = new Vector2(selfRect.rect.width, bubbleRect.sizeDelta.y+40);
        }
    }
}
