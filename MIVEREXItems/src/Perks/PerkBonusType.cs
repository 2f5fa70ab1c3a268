namespace MIVEREX.Perks
{
    /// <summary>
    /// What a perk changes, in percent of the base value. The *DecreasePercent kinds lower their
    /// value, so PerksController reports them negative.
    /// </summary>
    public enum PerkBonusType
    {
        ToolDurabilityCostDecreasePercent,
        ToolDurabilityBurnDecreasePercent,
        SprintStaminaBurnDecreasePercent,
        SprintStaminaRegenIncreasePercent,
        AnimalDamageIncreasePercent,
        HumanDamageIncreasePercent,
        ShoesWarmthMultiplierPercentage,
        ClothesBonusMultiplierPercentage,
        ClothesWarmthMultiplierPercentage,
    }
}
