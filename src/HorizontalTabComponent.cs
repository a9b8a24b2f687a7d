namespace Aphelion
{
    /// <summary>
    /// A row of tabs: a horizontal list whose entries are drawn from their textures (TextureSelected
    /// on the chosen tab), which also give their mouse areas.
    /// </summary>
    class HorizontalTabComponent : HorizontalListComponent
    {
        public HorizontalTabComponent()
            : base(Fonts.DescriptionFont)
        {
        }
    }
}
