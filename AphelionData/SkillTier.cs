using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A row of a skill tree; its entries are activated in order, one skill point each.
    /// </summary>
    public class SkillTier
    {
        public string Name { get; set; }

        [ContentSerializer(Optional = true)]
        public string Description { get; set; }

        public List<SkillTierEntry> SkillEntries { get; set; } = new List<SkillTierEntry>();

        /// <summary>
        /// Activates the first count inactive entries.
        /// </summary>
        public void ActivateAdditionalEntries(int count)
        {
            foreach (SkillTierEntry entry in SkillEntries)
            {
                if (count <= 0)
                    break;
                if (!entry.Active)
                {
                    entry.Active = true;
                    count--;
                }
            }
        }

        public SkillTier Clone()
        {
            SkillTier tier = (SkillTier)MemberwiseClone();
            tier.SkillEntries = SkillEntries.ConvertAll(entry => entry.Clone());
            return tier;
        }
    }
}
