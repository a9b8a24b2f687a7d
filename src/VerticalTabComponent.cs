namespace Aphelion
{
    /// <summary>
    /// A column of tabs: a vertical list whose entries are drawn from their textures (TextureSelected
    /// on the chosen tab), which also give their mouse areas.
    /// </summary>
    class VerticalTabComponent : ListComponent
    {
        public VerticalTabComponent()
            : base(Fonts.DescriptionFont)
        {
        }
    }
}
