namespace Garvelix.Mapping
{
    /// <summary>
    /// Selects how much detail IDescriptiveEntity.ToString produces.
    /// </summary>
    public enum EntityInformationFormattingType
    {
        NameOnly,
        SingleLine,
        MultipleLine
    }
}
