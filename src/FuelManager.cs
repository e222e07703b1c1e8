/*
 * Keeps a fuel amount that drains at fuelDecreaseRate per second and mirrors it on the slider.
 * When the fuel reaches zero, the game-over canvas is shown once, and LockFuelToMax stops the
 * drain and refills it. With the defaults, full fuel lasts 100 / 2 = 50 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class FuelManager : MonoBehaviour
{
    public Slider fuelSlider;
    public float maxFuel = 100f;
    public float fuelDecreaseRate = 2f;
    public float fuelIncreaseAmount = 20f;
    public UIManager uiManager;

    private float currentFuel;
    private bool isLocked = false;
    private bool isGameOver = false;

    void Start()
    {
        // Find UIManager if not assigned
        if (uiManager == null)
        {
            uiManager = FindObjectOfType<UIManager>();
        }

        // The slider's maximum is set before its first value so that the value is not clamped to
        // an older maximum.
        fuelSlider.maxValue = maxFuel;
        setFuel(maxFuel);
    }

    void Update()
    {
        if (!isLocked)
        {
            setFuel(currentFuel - fuelDecreaseRate * Time.deltaTime);
        }

        // Out of fuel: the game is over
        if (currentFuel <= 0f && !isGameOver)
        {
            isGameOver = true;
            uiManager.ShowGameOverCanvas();
        }
    }

    public void AddFuel(float amount)
    {
        setFuel(currentFuel + amount);
    }

    public void setFuel(float fuel)
    {
        currentFuel = Mathf.Clamp(fuel, 0f, maxFuel);
        fuelSlider.value = currentFuel;
    }

    public void LockFuelToMax()
    {
        isLocked = true;
        setFuel(maxFuel);
    }
}
