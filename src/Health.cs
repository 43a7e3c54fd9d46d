/*
 * Tracks hit points starting from MaxHealth. TakeDamage lets OnDamage handlers change the amount,
 * then subtracts it with a floor at zero and raises OnDeath on reaching zero. Once health is zero,
 * later calls return before any handler runs.
 */
using UnityEngine;

public class Health : MonoBehaviour
{
    public delegate void DamageEvent(ref int damage, GameObject source);
    public delegate void DeathEvent(GameObject source);

    /// <summary>
    /// Handlers may lower or cancel the damage through the ref parameter before it is taken.
    /// </summary>
    public event DamageEvent OnDamage;
    public event DeathEvent OnDeath;

    public int MaxHealth = 5;
    public int CurrentHealth;

    void Awake()
    {
        CurrentHealth = MaxHealth;
    }

    public void TakeDamage(int damage, GameObject source)
    {
        if (CurrentHealth <= 0)
            return;

        if (OnDamage != null)
            OnDamage(ref damage, source);

        if (damage <= 0)
            return;

        CurrentHealth = Mathf.Max(CurrentHealth - damage, 0);
        if (CurrentHealth == 0 && OnDeath != null)
            OnDeath(source);
    }

    public float GetHealthPercent()
    {
        return CurrentHealth / (float)MaxHealth;
    }
}
