namespace Garvelix.Mapping
{
    /// <summary>
    /// Selects how much detail IDescriptiveEntity.ToString produces.
    /// </summary>
    public enum EntityInformationFormattingType
    {
        NameOnly,
        SingleLine,
        MultipleLine,

        // Members the application uses that had none here.
        Default = 3,
        Terse = 4,
    }
}
