namespace Dollhouse.Mapgen
{
    /// <summary>
    /// The ambient stage scares. None (0) is no scare.
    /// </summary>
    public enum StageScareType
    {
        None,
        ShakeMap,
        SlamDoors,
        RisingWater,
        FogObscure,
        DistortingAir,
        LightsFlicker,
        RadioSounds,
    }
}
