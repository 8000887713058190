namespace Balancity
{
    /// <summary>
    /// The kinds of block a player can build, numbered 0 to 16. The names build localisation and
    /// progress keys ("block_Residential_0").
    /// </summary>
    public enum BlockType
    {
        Basic,
        Residential,
        Office,
        Terrace,
        PowerPlant,
        Windmill,
        Wind = Windmill,
        SolarPlant,
        Tree,
        Elevator,
        FireStation,
        PoliceStation,
        Hospital,
        ControlTower,
        TrainStation,
        Highway,
        PlaneTunnel,
        SpecialBuilding,

        /// <summary>
        /// One past the last kind; marks "not a tool button" in the build toolbar.
        /// </summary>
        Max,

        /// <summary>
        /// Same value as Max; level-script triggers read it as "any type".
        /// </summary>
        Null = Max
    }
}
