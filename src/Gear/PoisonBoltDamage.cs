namespace IncreaseHardMod.Gear
{
    /// <summary>Edits a poison bolt's HurtCollider; GearGun applies the poison itself.</summary>
    internal static class PoisonBoltDamage
    {
        /// <summary>The bolt's hit deals <paramref name="damage"/> to monsters and never harms players.</summary>
        internal static void Configure(HurtCollider collider, int damage)
        {
            collider.enemyDamage = damage;
            collider.enemyKill = false;
            collider.playerDamage = 0;
            collider.playerKill = false;
        }
    }
}
