/*
 * Parameter keys numbered implicitly from 0 to 13 in declaration order, so inserting a member
 * shifts every later value.
 */
namespace pelriVio.UtilsMirror.Revit.DataStorage.SharedParameters
{
    public enum ELinParams
    {
        LIN_ARTICLE_NUMBER = 0,
        LIN_DIMENSIONS_DESCRIPTION,
        LIN_SHORT_DESCRIPTION,
        LIN_LONG_DESCRIPTION,
        LIN_MANUFACTURER,
        LIN_ROOM_NAME,
        LIN_ROOM_NUMBER,
        LIN_APARTMENT_NAME,
        LIN_APARTMENT_NUMBER,
        LIN_MANUFACTURER_URL,
        LIN_EAN_GTIN,
        LIN_STLB,
        LIN_PRODUCT_URL,
        LIN_TYPE_HAS_FLANGES,
    }
}
