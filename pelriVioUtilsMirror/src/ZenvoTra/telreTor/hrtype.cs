/*
 * Eleven direction codes, 0 to 10, each tagged with a short Description text that reflection can
 * read. The Obsolete attribute marks every use of the type.
 */
using System.ComponentModel;

namespace ZenvoTra.telreTor
{
    [System.Obsolete("This struct is obsolete and only for compatibility with older BuildingTools versions")]
    public enum hrtype {
        [Description("?")]hrUndef =  0,
        [Description("N")]hrNord =  1,
        [Description("NE")]hrNordost =  2,
        [Description("E")]hrOst =  3,
        [Description("SE")]hrSuedost =  4,
        [Description("S")]hrSued =  5,
        [Description("SW")]hrSuedwest =  6,
        [Description("W")]hrWest =  7,
        [Description("NW")]hrNordwest =  8,
        [Description("H")]hrHor =  9,
        [Description("-")]hrChild = 10
    };
}
