/*
 * Shows a plant's growth stage on a skinned mesh by weighting two blend shapes looked up by name
 * in Awake. SetGrowth maps progress from 0 to 1 onto those weights. The component disables itself
 * when the renderer or either shape is missing.
 */
using UnityEngine;

public class PlantGrowthVisual : MonoBehaviour
{
    [SerializeField] private SkinnedMeshRenderer plantRenderer;
    
    [Header("Blend Shapes")]
    [SerializeField] private string smallKey = "Small";
    [SerializeField] private string mediumKey = "Medium";

    private int smallIndex = -1;
    private int mediumIndex = -1;

    private void Awake()
    {
        if (plantRenderer == null)
        {
            plantRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        }

        if (plantRenderer == null || plantRenderer.sharedMesh == null)
        {
            Debug.LogError("Не найден SkinnedMeshRenderer!");
            enabled = false;
            return;
        }

        smallIndex = plantRenderer.sharedMesh.GetBlendShapeIndex(smallKey);
        mediumIndex = plantRenderer.sharedMesh.GetBlendShapeIndex(mediumKey);
        
        if (smallIndex < 0 || mediumIndex < 0)
        {
            Debug.LogError("Не найдены Blend Shapes растения!");
            enabled = false;
            return;
        }

        SetGrowth(0f);
    }

    public void SetGrowth(float progress)
    {
        // Returns without effect if setup has not run or has failed, so callers need no checks.
        if (plantRenderer == null || plantRenderer.sharedMesh == null ||
            smallIndex < 0 || mediumIndex < 0)
        {
            return;
        }

        progress = Mathf.Clamp01(progress);
        
        // Small fades out over the first half while medium rises to a peak at 0.5 and then falls:
        // progress 0 gives 100/0, 0.25 gives 50/50, 0.5 gives 0/100, 0.75 gives 0/50 and 1 gives
        // 0/0, which leaves the base mesh.
        float smallWeight = Mathf.Clamp01(1f - progress * 2f) * 100f;
        float mediumWeight = (1f - Mathf.Abs(progress * 2f - 1f)) * 100f;

        plantRenderer.SetBlendShapeWeight(smallIndex, smallWeight);
        plantRenderer.SetBlendShapeWeight(mediumIndex, mediumWeight);
    }
}
