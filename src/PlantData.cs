/*
 * Asset defining one plant: its seed, harvest item and count, prefab, and growth time in seconds.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewPlant", menuName = "FrogMoon/Plant")]
public class PlantData : ScriptableObject
{
    public ItemData seedItem;
    public ItemData harvestItem;
    public GameObject plantPrefab;
    [Min(1)] public int harvestAmount = 2;
    [Min(1f)] public float growthSeconds = 60f;
}
