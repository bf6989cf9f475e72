/*
 * Pairs a SectionType with a count that starts at zero.
 */
namespace EvreRix.Models.SCModifier
{
    class Section
    {
        public SectionType type;
        public int secCount = 0;
        public Section(SectionType type)
        {
            this.type = type;
        }
    }
}
