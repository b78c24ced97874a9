using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The message panel of the stories: the text with a face on the left or the right, and the
/// option buttons. The stories run on their stage, so they go on while this object is inactive.
/// </summary>
public class NewNovelScreenMgr : MonoBehaviour
{
    public enum FaceType
    {
        None,
        Left,
        Right
    }

    public static NewNovelScreenMgr instance;

    public GameObject msgPanel;
    public Text msgText;
    public Image leftKao;
    public Image rightKao;
    public GameObject optionRoot;

    /// <summary>
    /// True while the shown message waits for the player's tap.
    /// </summary>
    public bool waitingTap;

    /// <summary>
    /// The option the player picked, or -1 while the options wait.
    /// </summary>
    public int selectedIndex = -1;

    void Awake()
    {
        instance = this;
        HideMsgPanel();
    }

    public void ShowMsg(string msg, Sprite kao, FaceType face)
    {
        msgText.text = msg;
        leftKao.gameObject.SetActive(face == FaceType.Left);
        rightKao.gameObject.SetActive(face == FaceType.Right);
        if (face != FaceType.None) (face == FaceType.Left ? leftKao : rightKao).sprite = kao;
        msgPanel.SetActive(true);
    }

    /// <summary>
    /// One button per option, each holding its label.
    /// </summary>
    public void ShowOptions(string[] options)
    {
        selectedIndex = -1;
        for (var i = 0; i < options.Length; i++)
        {
            var button = new GameObject("Option" + i);
            button.AddComponent<Text>().text = options[i];
            button.transform.SetParent(optionRoot.transform);
        }
        optionRoot.SetActive(true);
    }

    public void HideMsgPanel()
    {
        msgPanel.SetActive(false);
        HideOptions();
    }

    void HideOptions()
    {
        optionRoot.SetActive(false);
        for (var i = optionRoot.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(optionRoot.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// The tap on the message panel: a waiting message goes on.
    /// </summary>
    public void OnClickMsg()
    {
        waitingTap = false;
    }

    public void OnClickOption(int index)
    {
        selectedIndex = index;
        HideOptions();
    }
}
