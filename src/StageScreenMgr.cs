using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The stage screen: starts its stages, moves between a stage's views, holds the item bar, and
/// shows the end and clear screens.
/// </summary>
public class StageScreenMgr : MonoBehaviour
{
    /// <summary>
    /// A full-screen image that the stages fade.
    /// </summary>
    public GameObject alphaFilter;

    /// <summary>
    /// The item bar and the view arrows, hidden while a story runs.
    /// </summary>
    public GameObject hideInNovel;

    public GameObject itemBar;

    /// <summary>
    /// Shows an item for a moment when it is got.
    /// </summary>
    public Image itemGetImage;

    public GameObject topLevelFilter;

    /// <summary>
    /// The end screen, which shows the end's name.
    /// </summary>
    public Text endLabel;

    public GameObject clearPanel;

    public GameObject newOpPanelRoot;

    /// <summary>
    /// True once the player has clicked the shown new-opening panel.
    /// </summary>
    public bool clickNewOpPanel;

    /// <summary>
    /// The number of the stage being played.
    /// </summary>
    public int stageNumber { get; private set; }

    Stage[] stages;

    void Awake()
    {
        stages = GetComponentsInChildren<Stage>(true);
    }

    /// <summary>
    /// Starts stage number (from 1) afresh: its OnEnable resets it, then OnStart begins it.
    /// </summary>
    public void StartStage(int number)
    {
        stageNumber = number;
        foreach (var stage in stages)
        {
            stage.gameObject.SetActive(false);
        }
        for (var i = itemBar.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(itemBar.transform.GetChild(i).gameObject);
        }
        clickNewOpPanel = false;
        newOpPanelRoot.SetActive(false);
        itemGetImage.gameObject.SetActive(false);
        endLabel.gameObject.SetActive(false);
        clearPanel.SetActive(false);
        stages[number - 1].gameObject.SetActive(true);
        stages[number - 1].OnStart();
    }

    /// <summary>
    /// The retry button of the end screen.
    /// </summary>
    public void OnClickRetry()
    {
        StartStage(stageNumber);
    }

    /// <summary>
    /// The view arrows: the player moves to view index of the stage.
    /// </summary>
    public void OnClickView(int index)
    {
        stages[stageNumber - 1].OnView(index);
    }

    public void AddItem(ItemDef item)
    {
        var icon = new GameObject(item.itemName);
        icon.AddComponent<Image>().sprite = item.icon;
        icon.AddComponent<Draggable>();
        icon.transform.SetParent(itemBar.transform);
    }

    /// <summary>
    /// True when the icon being dragged now is that item; with consumeItem it also leaves the bar.
    /// </summary>
    public bool UseItem(string itemName, bool consumeItem = true)
    {
        for (var i = 0; i < itemBar.transform.childCount; i++)
        {
            var icon = itemBar.transform.GetChild(i);
            if (icon.name != itemName || !icon.GetComponent<Draggable>().isDragging) continue;
            if (consumeItem) Destroy(icon.gameObject);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Saves the end and shows the end screen; hideMsgPanel closes the message panel first.
    /// </summary>
    public IEnumerator GoToEnd(Ends.EndType type, bool hideMsgPanel = true)
    {
        if (hideMsgPanel) NewNovelScreenMgr.instance.HideMsgPanel();
        App.instance.SaveEnd(type, !App.instance.ends.IsReached(type));
        endLabel.text = type.ToString();
        endLabel.gameObject.SetActive(true);
        yield break;
    }

    /// <summary>
    /// Raises the saved cleared stage to this one, never lowering it, and shows the clear screen.
    /// </summary>
    public void StageClear()
    {
        if (App.clearedStageNumber < stageNumber) App.instance.SaveClearedStage(stageNumber);
        clearPanel.SetActive(true);
    }

    public void SetEnabledTopLevelFilter(bool enabled)
    {
        topLevelFilter.SetActive(enabled);
    }

    public void OnClickNewOpPanel()
    {
        clickNewOpPanel = true;
        newOpPanelRoot.SetActive(false);
    }
}
