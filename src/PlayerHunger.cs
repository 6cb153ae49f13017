/*
 * Drains a hunger value over time and lets the player spend food units to refill it, showing both
 * in an optional slider and text label. Start fills hunger and sizes the slider, Update drains it
 * every frame, and Eat and AddFood change the food count; every change ends in UpdateUI.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerHunger : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private Slider hungerBar;
    [SerializeField] private TMP_Text foodText;

    [Header("Hunger")]
    [SerializeField] private float maxHunger = 100f;
    [SerializeField] private float decreasePerSecond = 0.2f;
    [SerializeField] private float foodRestore = 35f;

    [Header("Inventory")]
    [SerializeField] private int foodCount = 3;
    [SerializeField] private float hunger;

    private void Start()
    {
        hunger = maxHunger;
        if (hungerBar != null)
            hungerBar.maxValue = maxHunger;
        UpdateUI();
    }

    private void Update()
    {
        // Multiplying by Time.deltaTime makes the rate per second, so at 0.2 a full bar of 100
        // empties in 500 seconds and then stays clamped at zero.
        hunger = Mathf.Max(0f, hunger - decreasePerSecond * Time.deltaTime);
        UpdateUI();
    }

    public void Eat()
    {
        // Eating at full hunger is refused, so no food unit is spent.
        if (foodCount <= 0 || hunger >= maxHunger) return;

        foodCount--;
        hunger = Mathf.Min(maxHunger, hunger + foodRestore);
        UpdateUI();
    }

    public void AddFood(int amount)
    {
        if (amount <= 0) return;

        foodCount += amount;
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (hungerBar != null)
            hungerBar.value = hunger;
        if (foodText != null)
            foodText.text = $"Еда: {foodCount}";
    }
}
