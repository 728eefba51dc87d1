/// <summary>
/// Anything a homing missile can damage.
/// </summary>
public interface IDamageable
{
    void TakeDamage(float damage);
}
