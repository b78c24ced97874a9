using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part of loading the game's scene: App, the message panel and the stage screen
/// with its twelve stages, each public field given a new object named after it, and the few
/// children that stage code finds by name or index. No scene file is read.
/// </summary>
public class Scene
{
    static readonly string[] Effects = { "Slash", "Heal", "Flash" };
    static Scene loaded;

    public GameObject root;
    public App app;
    public NewNovelScreenMgr novel;
    public StageScreenMgr stageScreenMgr;
    public Stage[] stages;

    /// <summary>
    /// Loads the scene in place of the last one loaded and starts stage stageNumber.
    /// </summary>
    public static Scene Load(int stageNumber)
    {
        if (loaded != null) UnityEngine.Object.Destroy(loaded.root);
        var scene = loaded = new Scene { root = new GameObject("Scene") };
        scene.app = scene.Add<App>("App");
        scene.novel = scene.Add<NewNovelScreenMgr>("NewNovelScreen");
        scene.stageScreenMgr = scene.Add<StageScreenMgr>("StageScreen");
        scene.stages = Enumerable.Range(1, 12).Select(number => scene.AddStage(number)).ToArray();
        scene.app.gameObject.SetActive(true);
        scene.novel.gameObject.SetActive(true);
        scene.stageScreenMgr.gameObject.SetActive(true);
        scene.stageScreenMgr.StartStage(stageNumber);
        return scene;
    }

    /// <summary>
    /// An inactive object holding T, its fields filled, so that it wakes only when activated.
    /// </summary>
    T Add<T>(string name) where T : Component, new()
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        gameObject.transform.SetParent(root.transform);
        var component = gameObject.AddComponent<T>();
        Fill(component, null, false);
        return component;
    }

    Stage AddStage(int number)
    {
        var gameObject = new GameObject("Stage" + number);
        gameObject.SetActive(false);
        gameObject.transform.SetParent(stageScreenMgr.transform);
        var type = typeof(Stage).Assembly.GetType("Stage" + number);
        var stage = (Stage)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(gameObject, null);
        AddFirstChild(stage, number);
        Fill(stage, stageScreenMgr, true);
        if (stage is Stage10 stage10)
        {
            for (var i = stage10.slashRoot.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(stage10.slashRoot.GetChild(i).gameObject);
            }
            for (var i = 0; i < 5; i++)
            {
                Image("Slash", stage10.slashRoot, false);
            }
        }
        if (stage is Stage12 stage12)
        {
            for (var i = 1; i <= 10; i++)
            {
                var ken = Image("LastKen", stage12.kens.transform, false).gameObject;
                ken.AddComponent<LastKen>().stageNumber = i;
                ken.AddComponent<Draggable>();
            }
            Text("TitleLogo", stage12.ending.transform);
            Text("EndLabel", stage12.ending.transform);
            Image("TopBtn", stage12.ending.transform, false);
            Image("ShareBtn", stage12.ending.transform, false);
        }
        return stage;
    }

    /// <summary>
    /// The first child, which Stage1 to Stage3 walk through to reset their slimes and coins.
    /// </summary>
    static void AddFirstChild(Stage stage, int number)
    {
        var children = number == 1 ? new[] { ("Slime", 4), ("Coin", 4), ("TapArea", 1) }
            : number == 2 ? new[] { ("PoisonSlime", 2), ("TapArea", 1) }
            : number == 3 ? new[] { ("PoisonSlime", 3), ("Coin", 3) }
            : null;
        if (children == null) return;
        var holder = new GameObject("Field");
        holder.transform.SetParent(stage.transform);
        foreach (var (name, count) in children)
        {
            for (var i = 0; i < count; i++)
            {
                Image(name, holder.transform, true);
            }
        }
    }

    /// <summary>
    /// Gives each public field a new object named after it, of the field's type. GameObjects,
    /// RectTransforms, CanvasGroups and MaouOdori come with an Image, since the stages fade and
    /// find them; Images made for a stage get inactive Slash, Heal and Flash children, since the
    /// stages look those up.
    /// </summary>
    static void Fill(Component component, StageScreenMgr stageScreenMgr, bool effects)
    {
        foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var value = Make(field.FieldType, field.Name, component.transform, stageScreenMgr, effects);
            if (value != null) field.SetValue(component, value);
        }
    }

    static object Make(Type type, string name, Transform parent, StageScreenMgr stageScreenMgr, bool effects)
    {
        if (type == typeof(StageScreenMgr)) return stageScreenMgr;
        if (type == typeof(Sprite)) return new Sprite { name = name };
        if (type == typeof(Sprite[])) return Enumerable.Range(0, 3).Select(i => new Sprite { name = name + i }).ToArray();
        if (type == typeof(AudioClip)) return new AudioClip { name = name };
        if (type == typeof(ItemDef)) return new ItemDef { itemName = name.EndsWith("Def") || name.EndsWith("def") ? name.Substring(0, name.Length - 3) : name };
        if (type == typeof(Text)) return Text(name, parent);
        if (type != typeof(GameObject) && type != typeof(Image) && type != typeof(RectTransform) && type != typeof(CanvasGroup) && type != typeof(MaouOdori)) return null;
        var image = Image(name, parent, effects);
        if (type == typeof(GameObject)) return image.gameObject;
        if (type == typeof(RectTransform)) return image.transform;
        if (type == typeof(CanvasGroup)) return image.gameObject.AddComponent<CanvasGroup>();
        if (type == typeof(MaouOdori)) return image.gameObject.AddComponent<MaouOdori>();
        return image;
    }

    static Image Image(string name, Transform parent, bool effects)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent);
        var image = gameObject.AddComponent<Image>();
        if (!effects) return image;
        foreach (var effect in Effects)
        {
            Image(effect, gameObject.transform, false).gameObject.SetActive(false);
        }
        return image;
    }

    static Text Text(string name, Transform parent)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent);
        return gameObject.AddComponent<Text>();
    }
}
