using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Plays a stage from player actions, one a line, as the engine would hand them to the game, and
/// prints what the screen shows.
/// </summary>
public class Player
{
    /// <summary>
    /// Game time with nothing going on after which the story is taken to wait for the player.
    /// </summary>
    const float StillSeconds = 10f;

    public readonly Scene scene;
    readonly TextWriter output;
    readonly Text[] endLabels;
    List<GameObject> shownItems = new List<GameObject>();
    string shownMsg;
    string shownOptions;
    readonly Dictionary<Text, string> shownEnds = new Dictionary<Text, string>();
    bool shownClear;

    public Player(int stageNumber, TextWriter output)
    {
        this.output = output;
        scene = Scene.Load(stageNumber);
        endLabels = scene.root.GetComponentsInChildren<Text>(true)
            .Where(text => string.Equals(text.name, "EndLabel", StringComparison.OrdinalIgnoreCase)).ToArray();
    }

    /// <summary>
    /// Plays the lines, then prints the saved progress; false, after printing the line, when an
    /// action can't be done.
    /// </summary>
    public bool Play(IEnumerable<string> lines)
    {
        Settle();
        foreach (var line in lines.Select(line => line.Trim()))
        {
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (!Do(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
            {
                output.WriteLine("error: " + line);
                return false;
            }
            Settle();
        }
        var ends = Enum.GetValues<Ends.EndType>().Where(scene.app.ends.IsReached);
        output.WriteLine($"saved: cleared={App.clearedStageNumber} ends={string.Join(",", ends)}");
        return true;
    }

    bool Do(string[] words)
    {
        switch (words[0])
        {
            case "click":
                return words.Length >= 2 && words.Length <= 3 && Call(words[1], words.ElementAtOrDefault(2));
            case "drop":
                return words.Length >= 3 && words.Length <= 4 && Drop(words[1], words[2], words.ElementAtOrDefault(3));
            case "choose":
                if (words.Length != 2 || !int.TryParse(words[1], out var option) || option < 0 || option >= Options().Length) return false;
                scene.novel.OnClickOption(option);
                return true;
            case "view":
                if (words.Length != 2 || !int.TryParse(words[1], out var view)) return false;
                scene.stageScreenMgr.OnClickView(view);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Calls the public handler on the stage, or else on the stage screen, as a button would; a
    /// handler that takes a GameObject or an Image is handed the named object.
    /// </summary>
    bool Call(string handler, string objectName)
    {
        var stage = scene.stages[scene.stageScreenMgr.stageNumber - 1];
        foreach (var target in new Component[] { stage, scene.stageScreenMgr })
        {
            var method = target.GetType().GetMethod(handler, BindingFlags.Public | BindingFlags.Instance);
            if (method == null || method.ReturnType != typeof(void)) continue;
            var parameters = method.GetParameters();
            object[] args = null;
            if (parameters.Length != (objectName == null ? 0 : 1)) return false;
            if (objectName != null)
            {
                var found = Find(objectName, _ => true);
                var type = parameters[0].ParameterType;
                if (found == null || !found.activeInHierarchy || type != typeof(GameObject) && type != typeof(Image)) return false;
                args = new object[] { type == typeof(GameObject) ? found : found.GetComponent<Image>() };
            }
            method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Drags the named object, calls the drop handler, then ends the drag, as the engine does when
    /// the player drops it there.
    /// </summary>
    bool Drop(string dragged, string handler, string objectName)
    {
        var found = Find(dragged, gameObject => gameObject.GetComponent<IBeginDragHandler>() != null);
        if (found == null || !found.activeInHierarchy) return false;
        var pointer = new PointerEventData();
        found.GetComponent<IBeginDragHandler>().OnBeginDrag(pointer);
        found.GetComponent<IDragHandler>()?.OnDrag(pointer);
        var done = Call(handler, objectName);
        found.GetComponent<IEndDragHandler>()?.OnEndDrag(pointer);
        return done;
    }

    /// <summary>
    /// The object of that name, name#k for the k-th: first in the stage, then in the whole scene.
    /// Hidden objects count, so that k stays the same; they can't be clicked or dragged.
    /// </summary>
    GameObject Find(string objectName, Func<GameObject, bool> accept)
    {
        var parts = objectName.Split('#');
        var k = 1;
        if (parts.Length > 2 || parts.Length == 2 && (!int.TryParse(parts[1], out k) || k < 1)) return null;
        var stage = scene.stages[scene.stageScreenMgr.stageNumber - 1].transform;
        foreach (var top in new[] { stage, scene.root.transform })
        {
            var matches = top.GetComponentsInChildren<Transform>(true)
                .Select(t => t.gameObject).Where(g => g.name == parts[0] && accept(g)).ToArray();
            if (matches.Length >= k) return matches[k - 1];
        }
        return null;
    }

    string[] Options()
    {
        var optionRoot = scene.novel.optionRoot.transform;
        if (!optionRoot.gameObject.activeInHierarchy) return new string[0];
        return Enumerable.Range(0, optionRoot.childCount).Select(i => optionRoot.GetChild(i).GetComponent<Text>().text).ToArray();
    }

    /// <summary>
    /// Steps the frame loop until the story waits for the player: options on screen, nothing
    /// running, or nothing going on for a long stretch. A message waiting for a tap is tapped.
    /// </summary>
    void Settle()
    {
        var still = 0f;
        while (still < StillSeconds)
        {
            Report();
            if (scene.novel.waitingTap) scene.novel.OnClickMsg();
            else if (Options().Length > 0 || FrameLoop.runningCoroutines == 0 && DOTween.TotalPlayingTweens() == 0) return;
            var resumes = FrameLoop.resumes;
            FrameLoop.Step();
            still = FrameLoop.resumes == resumes && DOTween.TotalPlayingTweens() == 0 ? still + FrameLoop.deltaTime : 0;
        }
        Report();
    }

    /// <summary>
    /// Prints what has come onto the screen since the last look.
    /// </summary>
    void Report()
    {
        var itemBar = scene.stageScreenMgr.itemBar.transform;
        var items = Enumerable.Range(0, itemBar.childCount).Select(i => itemBar.GetChild(i).gameObject).ToList();
        foreach (var item in shownItems.Except(items)) Print("- " + item.name);
        foreach (var item in items.Except(shownItems)) Print("+ " + item.name);
        shownItems = items;

        var novel = scene.novel;
        var msg = novel.msgPanel.activeSelf ? $"{Face(novel)}: {novel.msgText.text}" : null;
        if (msg != null && msg != shownMsg) Print(msg);
        shownMsg = msg;

        var options = Options();
        var shown = options.Length > 0 ? "? " + string.Join(" | ", options.Select((label, i) => $"{i}) {label}")) : null;
        if (shown != null && shown != shownOptions) Print(shown);
        shownOptions = shown;

        foreach (var label in endLabels)
        {
            var end = label.gameObject.activeInHierarchy ? label.text : null;
            if (end != null && (!shownEnds.TryGetValue(label, out var last) || last != end)) Print("END " + (end.EndsWith(" END") ? end.Substring(0, end.Length - 4) : end));
            shownEnds[label] = end;
        }

        var clear = scene.stageScreenMgr.clearPanel.activeInHierarchy;
        if (clear && !shownClear) Print("CLEAR " + scene.stageScreenMgr.stageNumber);
        shownClear = clear;
    }

    static string Face(NewNovelScreenMgr novel)
    {
        if (novel.leftKao.gameObject.activeSelf) return "Left " + (novel.leftKao.sprite?.name ?? "-");
        if (novel.rightKao.gameObject.activeSelf) return "Right " + (novel.rightKao.sprite?.name ?? "-");
        return "None -";
    }

    void Print(string line)
    {
        output.WriteLine(line.Replace("\r\n", " ").Replace("\n", " "));
    }
}
