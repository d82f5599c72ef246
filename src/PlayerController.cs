/*
 * Holds the player's health, which TakeDamage lowers and logs with no floor at zero.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public float health = 100f;

    public void TakeDamage(float damageAmount)
    {
        health -= damageAmount;

        Debug.Log($"Player took {damageAmount} damage. Remaining health: {health}");
    }
}
