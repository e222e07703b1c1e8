/*
 * Pickup that, when a collider tagged Player enters its trigger, awards points and fuel to
 * whichever managers exist in the scene, then removes itself.
 */
using UnityEngine;

public class Collectible : MonoBehaviour
{
    public int points = 1; 

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            ScoreManager scoreManager = FindObjectOfType<ScoreManager>();
            if (scoreManager != null)
            {
                scoreManager.AddScore(points);
            }

            FuelManager fuelManager = FindObjectOfType<FuelManager>();

            if (fuelManager != null)
            {
                // Fuel added comes from the fuel manager's own setting, not from this pickup.
                fuelManager.AddFuel(fuelManager.fuelIncreaseAmount);
            }

            Destroy(gameObject);
        }
    }
}
