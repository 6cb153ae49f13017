/// <summary>
/// Effects played by InteractionParticles. None comes first so an item without a pickup effect of
/// its own falls back to the default for its type.
/// </summary>
public enum InteractionParticleEffect
{
    None,
    IcePickup,
    IceHit,
    IceBreak,
    WaterSplash,
    Planting,
    Harvest,
    Steam,
    Sparks,
    Monument,
    Error,
    FullCartridge,
    EmptyCartridge
}
