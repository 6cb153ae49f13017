using UnityEngine;

/// <summary>
/// Универсальные неизменяемые данные предмета. Подходит для еды, топлива и любых расходников.
/// </summary>
[CreateAssetMenu(fileName = "New Item", menuName = "LanraRia/Item")]
public class ItemData : ScriptableObject
{
    [Header("General")]
    public string itemID;
    public string itemName;
    [TextArea] public string description;
    public Sprite icon;
    /// <summary>
    /// Fixed per asset; inventory and machines compare ItemData by reference, not by itemID.
    /// </summary>
    public ItemType itemType;

    [Header("Pickup particles")]
    public InteractionParticleEffect pickupEffect;

    [Header("Stack")]
    [Min(1)] public int maxStack = 99;
}
