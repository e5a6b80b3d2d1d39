namespace MyEmotions.Emotions.Situations
{
    /// <summary>
    /// Each member's name is also a key in the options file (parsed with the string enum converter)
    /// and a "&lt;language&gt;.Situations.&lt;name&gt;" config section, so renaming a member
    /// orphans saved settings.
    /// </summary>
    public enum EmotionSituation
    {
        RainStarted,
        WetStarted,
        ColdStarted,
        FogStarted,
        SailingStarted,
        BoardedShip,
        BowEquipped,
        ArrowsDepleted,
        WeaponDrawn,
        CauldronOpened,
        CauldronCookingStarted,
        CauldronCookingFinished,
        FoodEaten,
        HostileCreatureAttack,
        PortalUsed,
        SwampEntered,
        PlainsEntered,
        MountainsEntered,
        MistlandsEntered,
        DeathsquitoAttack,
        RaidStarted,
        BossSummoned,
        PlayerDeath,
        PlayerRespawned,
        EncumberedStarted,
        LowHealthStarted,
        WeaponBroken,
        FallDamageTaken,
        FishingCatch,
        TreeFelled,
        TamedCreature,
        RestedBuffStarted,
        RestedBuffExpired,
        CraftingCompleted,
        ShelterEntered,
        PlantHarvested,
        WildPlantGathered
    }
}
