using UnityEngine;

/// <summary>
/// An item that a stage hands the player: its name, by which the stages use it, and the icon that
/// the item bar shows.
/// </summary>
public class ItemDef
{
    public string itemName;
    public Sprite icon;
}
