/*
 * Asset listing plant definitions. FindBySeed returns the first plant whose seed item matches the
 * given seed, or null when there is no seed, no list or no match.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlantCatalog", menuName = "FrogMoon/Plant Catalog")]
public class PlantCatalog : ScriptableObject
{
    [SerializeField] private PlantData[] plants;

    public PlantData FindBySeed(ItemData seed)
    {
        if (seed == null || plants == null)
        {
            return null;
        }

        foreach (PlantData plant in plants)
        {
            // Null entries are skipped; with duplicate seeds, the earliest entry wins.
            if (plant != null && plant.seedItem == seed)
            {
                return plant;
            }
        }

        return null;
    }
}
