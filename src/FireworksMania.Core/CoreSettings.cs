namespace FireworksMania.Core
{
    /// <summary>
    /// Global toggles, all true by default. FireworksManager reads the physics and ignition flags
    /// every time it flushes its queues.
    /// </summary>
    public static class CoreSettings
    {
        public static bool AutoDespawnFireworks { get; set; } = true;
        public static bool EnableExplosionPhysicsForces { get; set; } = true;
        public static bool EnableIgnitionForces { get; set; } = true;
        public static bool EnableCameraShake { get; set; } = true;
    }
}
