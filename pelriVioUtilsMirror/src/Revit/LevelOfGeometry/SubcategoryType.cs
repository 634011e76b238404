/*
 * Seven subcategory kinds, numbered 0 to 6 in declaration order.
 */
namespace pelriVio.UtilsMirror.Revit.LevelOfGeometry
{
    public enum SubcategoryType
    {
        ProductSpace = 0,
        OperatingSpace,
        InstallationSpace,
        Symbol,
        Fixation,
        ManufacturerDetail,
        ProvisionForSpace
    }
}
