namespace EvreRix.Models.SCModifier
{
    /// <summary>
    /// The kinds of sections of a post-install script. Each name is also the script's [HEADER] key
    /// that holds how many sections of that kind there are.
    /// </summary>
    enum SectionType
    {
        ExtractFileSections,
        MoveSections,
        DeleteSections,
        OpenAccessSections,
        RegisterSections,
        SetLanguageSection,
        MakeLicenceSection
    }
}
