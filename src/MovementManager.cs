/*
 * Keeps the set of moving characters, reached through the static Instance that Awake sets. It
 * raises OnAllCharactersDoneMoving each time an end leaves the set empty, even when that character
 * was never registered.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovementManager : MonoBehaviour
{
    public static MovementManager Instance;
    public event System.Action OnAllCharactersDoneMoving;

    private HashSet<MonoBehaviour> movingCharacters = new HashSet<MonoBehaviour>();

    void Awake()
    {
        Instance = this;
    }

    public void RegisterMovementStart(MonoBehaviour character)
    {
        movingCharacters.Add(character);
    }

    public void RegisterMovementEnd(MonoBehaviour character)
    {
        movingCharacters.Remove(character);

        if (movingCharacters.Count == 0)
        {
            OnAllCharactersDoneMoving?.Invoke();
        }
    }
}
